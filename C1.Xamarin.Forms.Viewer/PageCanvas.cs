/*
 * A view that holds one PDF page in a bindable DocumentPage property and raises
 * DocumentPageChanged on every change to it. This includes clearing it to null during unbinding.
 */
using GrapeCity.Documents.Pdf;
using System;
using Xamarin.Forms;
using C1.Xamarin.Forms.Core;
using Page = GrapeCity.Documents.Pdf.Page;

namespace C1.Xamarin.Forms.Viewer
{
    internal class PageCanvas : View, IDependencyObject
    {
        public static readonly BindableProperty DocumentPageProperty = BindablePropertyEx.Register<PageCanvas, Page>(nameof(DocumentPage), null,
            (pc, o, n) =>
            {
                pc.OnDocumentPageChanged();
            });

        /// <summary>
        /// Assigned by FlexViewerPageFactory.CreatePageContent to the viewer that created it.
        /// </summary>
        internal FlexViewer _flexViewer;

        public PageCanvas()
        {
        }

        internal Page DocumentPage
        {
            get
            {
                return (Page)GetValue(DocumentPageProperty);
            }
            set
            {
                this.SetValue(DocumentPageProperty, value);
            }
        }

        internal event EventHandler DocumentPageChanged;

        private void OnDocumentPageChanged()
        {
            // Raised before the null check, so subscribers are also told when the page is cleared.
            DocumentPageChanged?.Invoke(this, new EventArgs());
            if (this.DocumentPage != null)
            {
            }
        }

    }
}
