/*
 * Runs a text search over the viewer's document and keeps the results grouped by page, together
 * with a cursor on the current match. StartSearchText calls FindText, fills a page-to-results
 * dictionary and puts the cursor on the first or last match. Next and Previous move that global
 * cursor. UpdateActivePage and activePositionPageIndex turn it into a page and an index within
 * that page by walking the dictionary. The highlight layer reads results page by page through
 * GetPageSearchResult.
 */
using System.Collections.Generic;
using Android.Content;
using C1.Android.Core;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf;

namespace C1.Android.Viewer
{
    /// <summary>
    /// Holds the matches on one page, in the order FindText returned them.
    /// </summary>
    internal class PageSearchResult
    {
        internal int pageIndex;
        internal List<FoundPosition> positions;

        public PageSearchResult(int pageIndex)
        {
            this.pageIndex = pageIndex;
            this.positions = new List<FoundPosition>();
        }
    }


    internal class SearchManager
    {
        Context _context;
        FlexViewer _flexViewer;
        /// <summary>
        /// Keyed by FoundPosition.PageIndex. The cursor logic walks it in enumeration order,
        /// counting each page's positions.
        /// </summary>
        Dictionary<int, PageSearchResult> _foundPages;
        internal PageSearchResult activePage;
        /// <summary>
        /// Global index over all matches, or -1 when there is no current match.
        /// </summary>
        internal int activePosIndex;
        internal int activePositionPageIndex
        {
            get
            {
                // Subtracts page sizes until the remainder goes negative and returns the remainder
                // from just before that, which is the index inside the current page. With pages of
                // 3 and 4 matches and activePosIndex 5: 5 - 3 = 2, then 2 - 4 < 0, so the result
                // is 2. With activePosIndex -1 the first subtraction goes negative and -1 is
                // returned.
                int totalCount = this.activePosIndex;
                foreach (var item in this._foundPages)
                {
                    var prevTotalCount = totalCount;
                    totalCount -= item.Value.positions.Count;

                    if (totalCount < 0)
                    {
                        totalCount = prevTotalCount;
                        break;
                    }
                }

                return totalCount;
            }
        }

        internal int searchCount { get; private set; }
        private object _foundPagesSync;

        internal SearchManager(FlexViewer fv, Context context)
        {
            _flexViewer = fv;
            this._foundPages = new Dictionary<int, PageSearchResult>();
            this.activePage = null;
            this.activePosIndex = -1;
            this._foundPagesSync = new object();
            this._context = context;
        }

        internal bool HasFoundPages()
        {
            lock (_foundPagesSync)
            {
                return _foundPages != null && _foundPages.Count > 0;
            }
        }

        internal IList<FoundPosition> StartSearchText(string text, bool wholeWord = false, bool matchCase = false,
            int fromPage = -1, int toPage = -1, bool inverted = false)
        {
            OutputRange outputRange;
            // If either bound is left at -1, the whole document is searched, and inverted then
            // selects the reversed range.
            if (fromPage == -1 || toPage == -1)
            {
                if (inverted)
                {
                    outputRange = OutputRange.AllInverted;
                }
                else
                {
                    outputRange = OutputRange.All;
                }

            }
            else
            {
                outputRange = new OutputRange(fromPage, toPage, inverted);
            }

            // The same device resolution is passed to FindText for both axes.
            var resolution = Util.GetResolution(_context);
            FindTextParams p = new FindTextParams(text, wholeWord, matchCase, resolution, resolution);
            IList<FoundPosition> ret = this._flexViewer.DocumentSource.FindText(p, outputRange);
            var hasResult = false;

            // searchCount is the total for this call, and Next uses it as the cursor's upper
            // bound.
            this.searchCount = ret.Count;
            foreach (var item in ret)
            {
                int pageIndex = item.PageIndex;

                PageSearchResult pageSearchResult;
                // Results are appended to any existing page entries. A page's entry is created on
                // its first match.
                if (!this._foundPages.TryGetValue(pageIndex, out pageSearchResult))
                {
                    pageSearchResult = new PageSearchResult(pageIndex);
                    this._foundPages[pageIndex] = pageSearchResult;
                }

                pageSearchResult.positions.Add(item);
                // Only the first returned match sets the cursor: to index 0, or to the last index
                // when inverted. In both cases activePage is the first returned match's page.
                if (!hasResult)
                {
                    hasResult = true;
                    this.activePage = pageSearchResult;
                    this.activePosIndex = inverted == true ? ret.Count - 1 : 0;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns null for a page with no matches.
        /// </summary>
        internal PageSearchResult GetPageSearchResult(int pageIndex)
        {
            lock (_foundPagesSync)
            {
                PageSearchResult ret;
                if (this._foundPages.TryGetValue(pageIndex, out ret))
                {
                    return ret;
                }
            }

            return null;
        }

        internal void Reset()
        {
            this._foundPages = new Dictionary<int, PageSearchResult>();
            this.activePage = null;
            this.activePosIndex = -1;
        }

        internal void Next()
        {
            // There is no wrap-around, so at the last match Next does nothing.
            if (activePosIndex < searchCount - 1)
            {
                activePosIndex++;
                UpdateActivePage();
            }
        }

        internal void Previous()
        {
            // Likewise, at index 0 or with no current match, Previous does nothing.
            if (activePosIndex > 0)
            {
                activePosIndex--;
                UpdateActivePage();
            }
        }

        private void UpdateActivePage()
        {
            // Uses the same walk as activePositionPageIndex: the first page where the remainder
            // turns negative becomes active. For index 5 with pages of 3 and 4 matches, that is
            // the second page. If the index is past all results, activePage is left unchanged.
            int totalCount = this.activePosIndex;
            foreach (var item in this._foundPages)
            {
                totalCount -= item.Value.positions.Count;

                if (totalCount < 0)
                {
                    this.activePage = item.Value;
                    break;
                }
            }
        }
    }
}
