/*
 * Paints search-match highlights over the visible pages of a FlexViewer. On each OnDraw the view's
 * actual size goes to Draw. Draw creates a RenderEngine once, rebinds it to the current canvas and
 * hands it to the viewer's graphics object. For each page in the viewport it then asks the search
 * manager for that page's matches and the highlight manager for screen rectangles, which the
 * graphics object paints. The current match is filled orange and other matches red.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using C1.Android.Core;

namespace C1.Android.Viewer
{
    /// <summary>
    /// The drawing happens in OnDraw. Search state is read from _flexViewer on every draw rather
    /// than stored here.
    /// </summary>
    internal class HighlightLayer : FrameLayout
    {
        internal FlexViewer _flexViewer;
        /// <summary>
        /// Once Draw has run, _renderHelper and _renderEngine refer to the same RenderEngine
        /// instance. Both stay null until the first draw with a non-zero size.
        /// </summary>
        RenderHelper _renderHelper;
        RenderEngine _renderEngine;

        public HighlightLayer(Context context, FlexViewer flexViewer) : base(context)
		{
            this._flexViewer = flexViewer;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
        }

        protected override void OnDraw(Canvas canvas)
        {
            var actualWidth = this.GetActualWidth();
            var actualHeight = this.GetActualHeight();

            // The sizes are truncated to int, so a layer less than one pixel wide or high counts
            // as zero and Draw paints nothing.
            var size = new C1Size((int)actualWidth, (int)actualHeight);
            this.Draw(size, canvas);
        }

        void Draw(C1Size arrangedSize, Canvas canvas)
        {
            // An empty layer returns before the render engine is touched, so EndDraw is not called
            // for that frame.
            if (arrangedSize.Height == 0 || arrangedSize.Width == 0)
                return;
            // The engine is built on the first draw with a real size and reused after that.
            if (this._renderEngine == null ||
                this._renderHelper == null)
            {
                var renderEngine = new RenderEngine(canvas, false);
                _renderEngine = renderEngine;
                _renderHelper = renderEngine;
            }

            ((RenderEngine)_renderHelper).SetGraphicCanvas(canvas);

            // This rectangle covers the whole layer in its own coordinates. GetHighlightBlocks
            // uses its width to centre pages when zoomed out.
            var rect = new System.Drawing.RectangleF(0, 0, (float)arrangedSize.Width, (float)arrangedSize.Height);

            var flexGraphics = this._flexViewer.GetGraphics();
            if (flexGraphics != null)
            {
                // The viewer's graphics object draws the blocks through this layer's engine, which
                // is bound to the canvas of this OnDraw.
                flexGraphics.SetRenderEngine(_renderEngine);

                if (this._flexViewer != null)
                {
					if (this._flexViewer.highlightManager != null)
                {
                    // The current match gets an opaque orange fill. Both styles use a transparent
                    // fore colour.
                    HighlightAttrs activeHighlight = new HighlightAttrs();
                    activeHighlight.BackColor = System.Drawing.Color.FromArgb(255, 244, 167, 33);
                    activeHighlight.ForeColor = System.Drawing.Color.Transparent;

                    HighlightAttrs matchHighlight = new HighlightAttrs();
                    matchHighlight.BackColor = System.Drawing.Color.Red;
                    matchHighlight.ForeColor = System.Drawing.Color.Transparent;
                        // Only the page range reported for the current viewport is scanned, and
                        // the loop treats both StartPage and EndPage as inclusive.
                        var pagesInViewport = this._flexViewer.PageFactory.GetPagesInViewport(this._flexViewer.ViewPort);
                        for (int pageIndex = pagesInViewport.StartPage; pageIndex <= pagesInViewport.EndPage; pageIndex++)
                        {
                            // A page with no matches yields null and is skipped.
                            var findPosition = this._flexViewer.searchManager.GetPageSearchResult(pageIndex);
                            if (findPosition != null)
                            {
                                // activePositionPageIndex is the current match's index within its
                                // own page. GetHighlightBlocks compares it with each block's index
                                // in this page's list.
                                var highlightBlocks = this._flexViewer.highlightManager.GetHighlightBlocks(findPosition.positions, activeHighlight, matchHighlight,
                                    rect, flexGraphics.GetPageCanvasSize(), flexGraphics.ratioX, flexGraphics.ratioY,
                                    this._flexViewer.searchManager.activePage.pageIndex, this._flexViewer.searchManager.activePositionPageIndex);

                                if (highlightBlocks != null && highlightBlocks.Count > 0)
                                {
                                    flexGraphics.DrawHighlightBlocks(highlightBlocks);
                                }
                            }
                        }
                    }
                }
            }

            // EndDraw closes every non-empty frame, including one where the viewer returned no
            // graphics object.
            _renderHelper.EndDraw();
        }
    }
}
