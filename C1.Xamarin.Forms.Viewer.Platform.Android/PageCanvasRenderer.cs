/*
 * Renders a forms PageCanvas with a native PageCanvas. The document page is bound, also assigned
 * once directly, and reassigned on every DocumentPageChanged event. The native canvas is linked to
 * a native viewer obtained by rendering the forms canvas's _flexViewer and taking its Control.
 */
using System;
using C1.Android.Core;
using C1.Android.Viewer;
using C1.Xamarin.Forms.Core.Platform.Android;
using Android.Content;
using GrapeCity.Documents.Pdf;

[assembly: Xamarin.Forms.ExportRenderer(typeof(C1.Xamarin.Forms.Viewer.PageCanvas), typeof(C1.Xamarin.Forms.Viewer.Platform.Android.PageCanvasRenderer))]

namespace C1.Xamarin.Forms.Viewer.Platform.Android
{
    internal class PageCanvasRenderer : C1ViewRenderer<PageCanvas, C1.Android.Viewer.PageCanvas>
    {
        public static void Init()
        {
            C1.Xamarin.Forms.Core.Platform.Android.C1CoreRenderer.Init();
        }

        public PageCanvasRenderer(Context context) : base(context)
        {

        }

        protected override C1.Android.Viewer.PageCanvas CreateNativeElement()
        {
            return new C1.Android.Viewer.PageCanvas(Context);
        }
        protected override void InitializeNativeElement()
        {
            this.NElement.SetBinding<PageCanvas>(C1.Android.Viewer.PageCanvas.DocumentPageProperty, XElement, x => x.DocumentPage);

            this.NElement.DocumentPage = this.XElement.DocumentPage;

            // The as-cast yields null if the rendered viewer is not a FlexViewerRenderer, and the
            // next line dereferences it.
            var flexviewer = this.XElement._flexViewer.ToNative(this) as FlexViewerRenderer;
            this.NElement._flexViewer = flexviewer.Control;

            this.XElement.DocumentPageChanged += XElement_DocumentPageChanged;
        }

        private void XElement_DocumentPageChanged(object sender, EventArgs e)
        {
            this.NElement.DocumentPage = this.XElement.DocumentPage;
        }

        protected override void FinalizeNativeElement()
        {
            this.XElement.DocumentPageChanged -= XElement_DocumentPageChanged;
            base.FinalizeNativeElement();
            // Unlike FlexViewerRenderer, which disposes the forms element, this disposes the
            // native element after base finalization.
            this.NElement.Dispose();
        }
    }
}
