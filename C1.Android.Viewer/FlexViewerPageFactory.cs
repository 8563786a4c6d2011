/*
 * Lays out the viewer's pages as one vertical column in which every page has the same height: the
 * loading page height plus page spacing, times PageWidthSmartScale. From that height it maps
 * scroll positions to page indexes, places each page's rectangle and gives the total scroll
 * height. It also creates PageCanvas views and attaches or detaches a document page on them.
 * FlexViewer must be set before any other member is used, since they all read from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Android.Views;
using Android.Widget;

using GrapeCity.Documents.Pdf;

namespace C1.Android.Viewer
{
    internal class FlexViewerPageFactory
    {
        private FlexViewer _flexViewerBase;
        private const int START_PAGE_INDEX = 0;

        public FlexViewerPageFactory()
        {
        }

        public FlexViewer FlexViewer
        {
            get { return _flexViewerBase; }
            internal set
            {
                _flexViewerBase = value;
            }
        }

        internal int PageCount
        {
            get
            {
                // A viewer with no document counts as having 0 pages.
                return FlexViewer.DocumentSource == null ? 0 : FlexViewer.DocumentSource.Pages.Count;
            }
        }

        internal double DefaultPageHeight
        {
            get
            {
                var flexViewer = FlexViewer;
                // Height of one page slot including the spacing below it. Example: height 800,
                // spacing 10, scale 0.5 gives 405.
                return (flexViewer.LoadingPageSize.Height + flexViewer.PageSpacing) * flexViewer.PageWidthSmartScale;
            }
        }

        public virtual void PreparePage(PageView pageView)
        {
            FlexViewer flexViewer = FlexViewer;
            pageView.BackgroundColor = flexViewer.PageBackgroundColor;
            pageView.BorderColor = flexViewer.PageBorderColor;
            pageView.BorderThickness = Core.ThicknessEx.Create(1.0);
        }

        public virtual object GetPageContentType()
        {
            return typeof(PageCanvas);
        }

        public virtual View CreatePageContent(object pageContentType, int pageIndex)
        {
            return new PageCanvas(FlexViewer.Context) { _flexViewer = FlexViewer };
        }

        /// <summary>
        /// Attaches the document's page at pageIndex to the view; DocumentSource must be set and
        /// the index in range.
        /// </summary>
        public virtual void BindPageContent(View pageContent, int pageIndex)
        {
            var flexViewer = FlexViewer;
            var document = flexViewer.DocumentSource;
            var canvas = pageContent as PageCanvas;
            canvas.DocumentPage = document.Pages[pageIndex];
        }

        public virtual void UnbindPageContent(View pageContent)
        {
            var canvas = pageContent as PageCanvas;
            canvas.DocumentPage = null;
        }

        /// <summary>
        /// Both ends use floor mode, so the range runs from the page under the viewport's top to
        /// the page under its bottom.
        /// </summary>
        internal PagePanelDisplayRange GetPagesInViewport(Core.C1Rect viewport)
        {
            int top = GetPageAtPosition(viewport.Top, true);
            int bottom = GetPageAtPosition(viewport.Bottom, true);

            return new PagePanelDisplayRange(top, bottom);
        }

        /// <summary>
        /// Returns the index of the page covering position; past the last page it returns the page
        /// count. floor selects the page that contains the position, otherwise the index after the
        /// page ending at or past it.
        /// </summary>
        internal int GetPageAtPosition(double position, bool floor)
        {
            var pageCount = this.PageCount;
            var defaultPageHeight = DefaultPageHeight;
            // First guess is floor(position / slot height), passed through Core.MathEx.Between
            // with 0 and the page count. Example: slot 100, position 250 gives 2.
            int pageIndex = Core.MathEx.Between(0, pageCount, (int)Math.Floor(position / defaultPageHeight), true);

            // page panel
            // Find the first page ends after the position.
            var pageTop = GetPageOffset(START_PAGE_INDEX, pageIndex);
            // From the guess, step forward until a page reaches position. Example: slot 100,
            // position 300 gives pageTop 300; floor returns 3, otherwise pageTop becomes 400 and
            // the result is 4.
            if (position >= pageTop)
            {
                for (int i = pageIndex; i < pageCount; i++)
                {
                    var pageHeight = defaultPageHeight;
                    if (floor && pageTop + pageHeight >= position)
                        return i;

                    pageTop += pageHeight;
                    if (!floor && pageTop >= position)
                        return i + 1;
                }
                return pageCount;
            }
            else
            {
                // When position lies above the guessed page, step backward instead; without a
                // match the result is the first page.
                for (int i = pageIndex; i > 1; i--)
                {
                    var pageHeight = defaultPageHeight;
                    if (!floor && pageTop - pageHeight <= position)
                        return i;

                    pageTop -= pageHeight;
                    if (floor && pageTop <= position)
                        return i - 1;
                }
            }
            return START_PAGE_INDEX;
        }

        /// <summary>
        /// Signed distance from one page's top to another's. Example: slot 100, from 0 to 3 gives
        /// 300, from 3 to 0 gives −300.
        /// </summary>
        public double GetPageOffset(int fromPage, int toPage)
        {
            var pageHeight = DefaultPageHeight;
            if (fromPage <= toPage)
                return (toPage - fromPage) * pageHeight;
            else
                return -(fromPage - toPage) * pageHeight;
        }

        /// <summary>
        /// Lazily yields from through from + count − 1; a count of 0 or less yields nothing.
        /// </summary>
        internal IEnumerable<int> EnumeratePages(int from, int count)
        {
            for (int i = from; i < (from + count); i++)
            {
                yield return i;
            }
        }

        /// <summary>
        /// Scaled top padding, every page, the gaps between pages and scaled bottom padding.
        /// Example: 3 pages of 800, spacing 10, padding 20 and 20, zoom 1 gives 2460, which matches
        /// the bottom of the last page placed by GetPagePosition.
        /// </summary>
        internal double GetDesiredExtendHeight()
        {
            var flexViewer = FlexViewer;
            var document = flexViewer.DocumentSource;
            var zoom = flexViewer.PageWidthSmartScale;
            Core.C1Size loadingPageSize = flexViewer.LoadingPageSize;
            var pageHeight = loadingPageSize.Height * zoom;
            double spacing = flexViewer.PageSpacing * zoom;
            var padding = flexViewer.Padding;
            int pageCount = document.Pages.Count;
            double height = 0;
            height += padding.Top * zoom;
            height += pageHeight * pageCount;
            height += spacing * (pageCount - 1);
            height += padding.Bottom * zoom;
            return height;
        }

        internal Core.C1Rect GetPagePosition(int pageIndex, PageView pageView, Core.C1Size availableSize)
        {
            FlexViewer flexViewer = FlexViewer;
            double zoom = flexViewer.PageWidthSmartScale;
            var padding = flexViewer.Padding;

            // Centers the page horizontally in the padded area: half the difference between the
            // left and right padding, scaled.
            double dx = (padding.Left - padding.Right) * zoom / 2;

            // Example: available width 1000, page 800, padding left 30 and right 10, zoom 1 gives
            // dx 10 and x 110.
            double x = (availableSize.Width - pageView.TargetWidth) / 2 + dx;
            double y = padding.Top * zoom;
            // Each earlier page adds one slot height, so page i's top is the scaled top padding
            // plus i times the slot.
            y += this.GetPageOffset(START_PAGE_INDEX, pageIndex);
            return new Core.C1Rect(
                x,
                y,
                pageView.TargetWidth,
                pageView.TargetHeight
            );
        }
    }
}
