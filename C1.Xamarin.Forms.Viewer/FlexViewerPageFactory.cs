/*
 * Builds and fills the views for each page of a FlexViewer's document. PreparePage styles a
 * PageView frame from the viewer's page colors. CreatePageContent makes a PageCanvas linked to the
 * viewer, and BindPageContent and UnbindPageContent attach and detach the document page at an
 * index. Every member reads through the FlexViewer back-reference set by FlexViewer.PageFactory,
 * so the factory must be attached to a viewer before use.
 */
#region Using directives

using System.IO;
using Xamarin.Forms;
using C1.Xamarin.Forms.Core;
using GrapeCity.Documents.Pdf;

#endregion

namespace C1.Xamarin.Forms.Viewer
{
    internal class FlexViewerPageFactory 
    {
        #region Private Members

        private FlexViewer _flexViewerBase;

        #endregion

        #region Internal Properties

        public FlexViewerPageFactory()
        {
        }

        public FlexViewer FlexViewer
        {
            get { return _flexViewerBase; }
            internal set { _flexViewerBase = value; }
        }

        /// <summary>
        /// Returns 0 when the viewer has no document; it throws if no viewer is attached.
        /// </summary>
        internal int PageCount
        {
            get {
                if(this.FlexViewer.DocumentSource == null)
                {
                    return 0;
                }
                return this.FlexViewer.DocumentSource.Pages.Count;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The border thickness is fixed at 1 on every side, whatever the viewer settings are.
        /// </summary>
        public virtual void PreparePage(PageView pageView)
        {
            FlexViewer fv = this.FlexViewer;

            pageView.SetBackground(fv.PageBackgroundColor);
            pageView.BorderColor = fv.PageBorderColor;
            pageView.BorderThickness = ThicknessEx.Create(1);
        }

        public virtual object GetPageContentType()
        {
            return typeof(object);
        }

        public virtual View CreatePageContent(object pageContentType, int pageIndex)
        {            
            return new PageCanvas
            {
                _flexViewer = this.FlexViewer
            };
        }

        public virtual void BindPageContent(View pageContent, int pageIndex)
        {
            FlexViewer fv = this.FlexViewer;
            GcPdfDocument doc = fv.DocumentSource;

            // The content must be a PageCanvas from CreatePageContent, and pageIndex must lie from
            // 0 to PageCount - 1.
            PageCanvas canvas = pageContent as PageCanvas;
            canvas.DocumentPage = doc.Pages[pageIndex];
        }

        public virtual void UnbindPageContent(View pageContent)
        {
            PageCanvas canvas = pageContent as PageCanvas;
            // Setting null still raises the canvas's DocumentPageChanged event.
            canvas.DocumentPage = null;
        }

        #endregion

    }
}
