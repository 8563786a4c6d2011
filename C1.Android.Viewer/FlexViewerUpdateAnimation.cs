/*
 * Adds nothing to C1Animation; the manager sets its duration and easing.
 */
using C1.Android.Core;

namespace C1.Android.Viewer
{

    internal class FlexViewerUpdateAnimation : C1Animation
    {
    }
}
