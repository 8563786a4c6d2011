/*
 * Converts the matches found on one page into screen rectangles for the highlight overlay.
 * GetHighlightBlocks maps each match's bounds from page units into layer pixels. It uses the
 * page-to-canvas ratios, the viewer's zoom, the page's vertical slot and the current scroll
 * offsets. Each rectangle is tagged with either the active style or the ordinary match style.
 * HighlightBlock and HighlightAttrs carry that result to the viewer's graphics code.
 */
using System;
using System.Drawing;

namespace C1.Android.Viewer
{
    internal class HighlightManager
    {
        private FlexViewer _flexViewer;

        internal HighlightManager(FlexViewer fv)
        {
            this._flexViewer = fv;
        }

        /// <summary>
        /// Returns one block per position, in input order, or an empty list when positions is
        /// empty. activeIndex indexes this same list. Only that entry gets activeHighlight, and
        /// only when its PageIndex equals activePageIndex.
        /// </summary>
        internal System.Collections.Generic.List<HighlightBlock> GetHighlightBlocks(
           System.Collections.Generic.List<GrapeCity.Documents.Pdf.FoundPosition> positions, HighlightAttrs activeHighlight, HighlightAttrs matchHighlight,
           RectangleF highLightCanvasSize, RectangleF pageCanvasSize, double ratioX, double ratioY, int activePageIndex, int activeIndex = 0)
        {
            var scale = this._flexViewer.ScrollViewer.ZoomFactor;
            var pageHeightWithVerticalSpace = this._flexViewer.PageHeightWithVerticalSpaceInZoom;
            // At zoom 1 or below, the page is centred horizontally: a 1000 px layer, an 800 px
            // page and zoom 0.5 give (1000 - 400) / 2 = 300 px. Above 1, the offset is the left
            // padding times the viewer's ZoomFactor.
            var canvasOffsetX = this._flexViewer.ScrollViewer.ZoomFactor <= 1 ? (highLightCanvasSize.Width - scale * pageCanvasSize.Width) / 2 : this._flexViewer.Padding.Left * this._flexViewer.ZoomFactor;
            var canvasOffsetY = this._flexViewer.PageAreaPaddingTopInZoom;

            var ret = new System.Collections.Generic.List<HighlightBlock>();

            if (positions.Count > 0)
            {
                int index = 0;
                foreach (var pos in positions)
                {
                    var quadrilateral = pos.Bounds;

                    // Corner B gives the block's origin. Page units are scaled by the ratio and
                    // the zoom, then shifted by the canvas offset and the horizontal scroll.
                    var posX = (float)(quadrilateral.B.X * ratioX * scale + canvasOffsetX - this._flexViewer.HorizontalOffset);
                    // Each earlier page adds one page height including its gap. A match with
                    // PageIndex 2 therefore starts 2 × pageHeightWithVerticalSpace below the top
                    // padding, before the vertical scroll is subtracted.
                    var posY = (float)(canvasOffsetY + (pageHeightWithVerticalSpace * pos.PageIndex +
                                        quadrilateral.B.Y * ratioY * scale) - this._flexViewer.VerticalOffset);
                    var renderPos = new PointF(posX, posY);
                    // Width comes from the A–D span and height from the A–B span. Each is scaled
                    // like the origin and made non-negative with Math.Abs.
                    var size = new SizeF((float)(ratioX * Math.Abs(quadrilateral.A.X - quadrilateral.D.X) * scale),
                             (float)(ratioY * Math.Abs(quadrilateral.A.Y - quadrilateral.B.Y) * scale));

                    if (index == activeIndex && positions[activeIndex].PageIndex == activePageIndex)
                    {
                        ret.Add(new HighlightBlock(renderPos, size, activeHighlight));
                    }
                    else
                    {
                        ret.Add(new HighlightBlock(renderPos, size, matchHighlight));

                    }
                    index++;
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// A read-only record of one rectangle to paint: its top-left position and size in layer
    /// pixels, plus its colours.
    /// </summary>
    internal class HighlightBlock
    {
        PointF _position;
        SizeF _size;
        HighlightAttrs _highlightAttrs;

        public HighlightBlock(PointF position, SizeF size, HighlightAttrs highlightAttrs)
        {
            this._position = position;
            this._highlightAttrs = highlightAttrs;
            this._size = size;
        }

        public HighlightAttrs HighlightAttrs
        {
            get { return this._highlightAttrs; }
        }

        public SizeF BlockSize
        {
            get { return this._size; }
        }

        public PointF Position
        {
            get { return this._position; }
        }
    }

    /// <summary>
    /// HighlightAttrs is a value type, so each block keeps its own copy of the colours it was
    /// given.
    /// </summary>
    internal struct HighlightAttrs
    {
        System.Drawing.Color _backColor;
        System.Drawing.Color _foreColor;
        public System.Drawing.Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }

        public System.Drawing.Color ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; }
        }
    }
}
