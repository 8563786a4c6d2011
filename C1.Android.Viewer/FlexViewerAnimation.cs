/*
 * Pairs an Android view with the kind of animation queued for it.
 */
using Android.Views;

namespace C1.Android.Viewer
{
    internal class FlexViewerAnimation
    {
        internal FlexViewerAnimationKind Kind { get; set; }
        internal View Control { get; set; }
    }
}
