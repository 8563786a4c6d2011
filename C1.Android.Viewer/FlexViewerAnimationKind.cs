namespace C1.Android.Viewer
{
    /// <summary>
    /// The kinds of animation that FlexViewerAnimationManager runs. Collapse fades a view out.
    /// </summary>
    internal enum FlexViewerAnimationKind
    {
        Collapse,
    }
}
