// Stand-in for the maker's PDF document library's drawing types (GrapeCity.Documents.Drawing,
// .Imaging, .Text, .Common): the graphics base class that a renderer overrides, the bitmap that
// pages are handed over in, and the geometry of search results.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// Imitates the library's drawing, imaging, text and geometry types only as far as the stub PDF
    /// code uses them. GcGraphics is the base that a renderer overrides, and its public DrawImage
    /// passes straight to InternalDrawImage. GcBitmap copies a SkiaSharp bitmap into unmanaged
    /// memory that Dispose frees. OutputRange turns a page range into 0-based indexes, and
    /// FindTextParams carries one search.
    /// </summary>
    public interface IPath : IDisposable
    {
    }

    public interface IClipRegion : IDisposable
    {
    }

    public interface IImage
    {
        Imaging.GcBitmap ToGcBitmap(out bool isTemporary);
    }

    public enum FillMode { Alternate, Winding }

    public enum FigureEnd { Open, Closed }

    public enum ArcSize { Small, Large }

    public enum SweepDirection { CounterClockwise, Clockwise }

    public class Pen
    {
        public Color Color { get; set; }
        public float Width { get; set; }
    }

    public class Brush
    {
    }

    public class ArcSegment
    {
        public PointF Point { get; set; }
        public SizeF Size { get; set; }
        public float RotationAngle { get; set; }
        public ArcSize ArcSize { get; set; }
        public SweepDirection SweepDirection { get; set; }
    }

    /// <summary>The graphics that a document draws on; a renderer overrides the Internal* members.</summary>
    public abstract class GcGraphics : IDisposable
    {
        public abstract float Resolution { get; set; }

        public abstract Matrix3x2 Transform { get; set; }

        /// <summary>Draws the image into the bounds, which the transform maps onto the target.</summary>
        public void DrawImage(IImage image, RectangleF bounds, float opacity = 1f)
        {
            InternalDrawImage(bounds, image, opacity);
        }

        protected abstract IClipRegion InternalCreateClipRegion(IPath graphicsPath);
        protected abstract IClipRegion InternalCreateClipRegion(RectangleF bounds);
        protected abstract IPath InternalCreatePath();
        protected abstract void InternalDrawEllipse(RectangleF bounds, Pen pen);
        protected abstract void InternalDrawImage(RectangleF dstRect, IImage image, float opacity);
        protected abstract void InternalDrawLine(PointF p1, PointF p2, Pen pen);
        protected abstract void InternalDrawLines(PointF[] points, Pen pen);
        protected abstract void InternalDrawPath(IPath path, Pen pen);
        protected abstract void InternalDrawPolygon(PointF[] points, Pen pen);
        protected abstract void InternalDrawRectangle(RectangleF bounds, Pen pen);
        protected abstract void InternalDrawRoundRect(RectangleF bounds, float radiusX, float radiusY, Pen pen);
        protected abstract void InternalDrawTextLayout(Text.TextLayout layout, PointF location);
        protected abstract void InternalFillEllipse(RectangleF bounds, Brush brush, RectangleF? brushBounds, Matrix3x2? brushTransform);
        protected abstract void InternalFillEllipse(RectangleF bounds, Color color);
        protected abstract void InternalFillPath(IPath path, Brush brush, RectangleF? brushBounds, Matrix3x2? brushTransform);
        protected abstract void InternalFillPath(IPath path, Color color);
        protected abstract void InternalFillPolygon(PointF[] points, Brush brush, FillMode fillMode, RectangleF? brushBounds, Matrix3x2? brushTransform);
        protected abstract void InternalFillPolygon(PointF[] points, Color color, FillMode fillMode);
        protected abstract void InternalFillRectangle(RectangleF bounds, Brush brush, RectangleF? brushBounds, Matrix3x2? brushTransform);
        protected abstract void InternalFillRectangle(RectangleF bounds, Color color);
        protected abstract void InternalFillRoundRect(RectangleF bounds, float radiusX, float radiusY, Brush brush, RectangleF? brushBounds, Matrix3x2? brushTransform);
        protected abstract void InternalFillRoundRect(RectangleF bounds, float radiusX, float radiusY, Color color);
        protected abstract void InternalRemoveClip(IClipRegion clipRegion);
        protected abstract void InternalSetClip(IClipRegion clipRegion);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace GrapeCity.Documents.Imaging
{
    /// <summary>A bitmap whose RawData holds one packed, not premultiplied ARGB int a pixel, row by row.</summary>
    public class GcBitmap : Drawing.IImage, IDisposable
    {
        internal GcBitmap(SKBitmap source)
        {
            PixelWidth = source.Width;
            PixelHeight = source.Height;
            RawData = Marshal.AllocHGlobal(PixelWidth * PixelHeight * 4);
            var info = new SKImageInfo(PixelWidth, PixelHeight, SKColorType.Bgra8888, SKAlphaType.Unpremul);
            using (var pixmap = source.PeekPixels())
                pixmap.ReadPixels(info, RawData, info.RowBytes, 0, 0);
        }

        public int PixelWidth { get; }
        public int PixelHeight { get; }
        public IntPtr RawData { get; private set; }

        public GcBitmap ToGcBitmap(out bool isTemporary)
        {
            isTemporary = false;
            return this;
        }

        public void Dispose()
        {
            if (RawData != IntPtr.Zero)
                Marshal.FreeHGlobal(RawData);
            RawData = IntPtr.Zero;
        }
    }
}

namespace GrapeCity.Documents.Text
{
    public class Font
    {
        internal Font(UglyToad.PdfPig.Fonts.Standard14Fonts.Standard14Font standard) { Standard = standard; }

        internal UglyToad.PdfPig.Fonts.Standard14Fonts.Standard14Font Standard { get; }
    }

    public class TextFormat
    {
        public Font Font { get; set; }
        public float FontSize { get; set; }
    }

    public class TextLayout
    {
    }
}

namespace GrapeCity.Documents.Common
{
    public struct Quadrilateral
    {
        public Quadrilateral(PointF a, PointF b, PointF c, PointF d) { A = a; B = b; C = c; D = d; }

        public PointF A { get; }
        public PointF B { get; }
        public PointF C { get; }
        public PointF D { get; }
    }

    /// <summary>Pages from one to another (1-based), or all, in order or backwards.</summary>
    public class OutputRange
    {
        readonly bool _all;

        public OutputRange(int fromPage, int toPage, bool inverted = false)
        {
            FromPage = fromPage;
            ToPage = toPage;
            Inverted = inverted;
        }

        OutputRange(bool inverted) { _all = true; Inverted = inverted; }

        public static OutputRange All => new OutputRange(false);
        public static OutputRange AllInverted => new OutputRange(true);

        public int FromPage { get; }
        public int ToPage { get; }
        public bool Inverted { get; }

        /// <summary>The 0-based indexes of the range's pages; a range outside the document throws.</summary>
        internal IEnumerable<int> GetPageIndexes(int pageCount)
        {
            int from = _all ? 1 : FromPage, to = _all ? pageCount : ToPage;
            if (!_all && (from < 1 || to > pageCount || from > to))
                throw new ArgumentOutOfRangeException(nameof(ToPage), $"Pages {from} to {to} are not in a document of {pageCount} pages.");
            var indexes = Enumerable.Range(from - 1, Math.Max(0, to - from + 1));
            return Inverted ? indexes.Reverse() : indexes;
        }
    }

    public class FindTextParams
    {
        public FindTextParams(string text, bool wholeWord, bool matchCase, float dpiX = 72, float dpiY = 72)
        {
            Text = text; WholeWord = wholeWord; MatchCase = matchCase; DpiX = dpiX; DpiY = dpiY;
        }

        public string Text { get; }
        public bool WholeWord { get; }
        public bool MatchCase { get; }
        public float DpiX { get; }
        public float DpiY { get; }
    }
}
