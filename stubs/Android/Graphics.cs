// Stand-in for the Android framework's drawing classes (Android.Graphics): thin wrappers over
// SkiaSharp's own types, so that what the viewer draws ends in real pixels.
using System;
using System.Globalization;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        readonly uint _argb;

        public Color(int argb) { _argb = (uint)argb; }

        public Color(int r, int g, int b, int a = 255)
        {
            _argb = ((uint)(a & 0xff) << 24) | ((uint)(r & 0xff) << 16) | ((uint)(g & 0xff) << 8) | (uint)(b & 0xff);
        }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public int ToArgb() => (int)_argb;

        /// <summary>Parses "#RGB", "#RRGGBB" and "#AARRGGBB".</summary>
        public static Color ParseColor(string text)
        {
            // This stub also takes three digits and text without the '#', and rejects colour
            // names, while Android's Color.parseColor needs the '#', takes only six or eight
            // digits, and knows names such as red.
            var hex = text.Trim().TrimStart('#');
            if (hex.Length == 3)
                hex = string.Concat(hex[0], hex[0], hex[1], hex[1], hex[2], hex[2]);
            if (hex.Length == 6)
                hex = "ff" + hex;
            if (hex.Length != 8)
                throw new ArgumentException("Unknown color: " + text);
            return new Color((int)uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        internal SKColor ToSK() => new SKColor(_argb);

        public static explicit operator int(Color c) => c.ToArgb();
        public static bool operator ==(Color a, Color b) => a._argb == b._argb;
        public static bool operator !=(Color a, Color b) => a._argb != b._argb;
        public bool Equals(Color other) => _argb == other._argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => (int)_argb;
    }

    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        internal SKRect ToSK() => new SKRect(Left, Top, Right, Bottom);
    }

    public class Typeface : Java.Lang.Object
    {
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Value = SKMatrix.Identity;

        /// <summary>Nine row-major values: scale x, skew x, translate x, skew y, scale y, translate y, and the perspective row.</summary>
        public void SetValues(float[] values)
        {
            Value = new SKMatrix(values[0], values[1], values[2], values[3], values[4], values[5], values[6], values[7], values[8]);
        }

        public void GetValues(float[] values)
        {
            Value.GetValues(values);
        }

        public void Set(Matrix other) => Value = other.Value;

        public void PreConcat(Matrix other) => Value = Value.PreConcat(other.Value);
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style { Fill, Stroke, FillAndStroke }

        /// <summary>
        /// Antialiasing is on here from the start; a new Android Paint has it off until the
        /// anti-alias flag is set.
        /// </summary>
        internal readonly SKPaint Native = new SKPaint { IsAntialias = true };

        public Color Color
        {
            get => new Color((int)(uint)Native.Color);
            set => Native.Color = value.ToSK();
        }

        public float StrokeWidth
        {
            get => Native.StrokeWidth;
            set => Native.StrokeWidth = value;
        }

        public void SetStyle(Style style)
        {
            Native.Style = style == Style.Fill ? SKPaintStyle.Fill : style == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.StrokeAndFill;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Native.Dispose();
            base.Dispose(disposing);
        }
    }

    public class Path : Java.Lang.Object
    {
        public enum FillType { Winding, EvenOdd }

        internal readonly SKPath Native = new SKPath();

        public void MoveTo(float x, float y) => Native.MoveTo(x, y);
        public void LineTo(float x, float y) => Native.LineTo(x, y);
        public void QuadTo(float x1, float y1, float x2, float y2) => Native.QuadTo(x1, y1, x2, y2);
        public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => Native.CubicTo(x1, y1, x2, y2, x3, y3);
        public void Close() => Native.Close();
        public void AddPath(Path path) => Native.AddPath(path.Native);
        public void SetFillType(FillType fillType) => Native.FillType = fillType == FillType.Winding ? SKPathFillType.Winding : SKPathFillType.EvenOdd;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Native.Dispose();
            base.Dispose(disposing);
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum Config { Argb8888 }

        internal SKBitmap Native;

        Bitmap(SKBitmap native) { Native = native; }

        public int Width => Native.Width;
        public int Height => Native.Height;

        /// <summary>A bitmap of the given colours: one packed, not premultiplied ARGB int a pixel, row by row.</summary>
        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config)
        {
            var bmp = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
            System.Runtime.InteropServices.Marshal.Copy(colors, 0, bmp.GetPixels(), width * height);
            return new Bitmap(bmp);
        }

        /// <summary>The part of the source given by x, y, width and height, transformed by the matrix.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // The filter argument is ignored here and the source is always sampled linearly,
            // whereas Android filters only when it is true.
            var bounds = m.Value.MapRect(new SKRect(0, 0, width, height));
            var bmp = new SKBitmap(new SKImageInfo((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), SKColorType.Bgra8888, SKAlphaType.Premul));
            using (var canvas = new SKCanvas(bmp))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(m.Value);
                using (var image = SKImage.FromBitmap(source.Native))
                    canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), new SKSamplingOptions(SKFilterMode.Linear));
            }
            return new Bitmap(bmp);
        }

        /// <summary>
        /// Does nothing in this stub, so the pixels stay until Dispose; Android frees them, and the
        /// bitmap may no longer be drawn.
        /// </summary>
        public void Recycle()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Native?.Dispose();
            Native = null;
            base.Dispose(disposing);
        }
    }

    public class Canvas : Java.Lang.Object
    {
        internal readonly SKCanvas Native;

        internal Canvas(SKCanvas native) { Native = native; }

        public int Save() => Native.Save();
        public int SaveLayerAlpha(float left, float top, float right, float bottom, int alpha)
        {
            using (var paint = new SKPaint { Color = SKColors.Black.WithAlpha((byte)alpha) })
                return Native.SaveLayer(new SKRect(left, top, right, bottom), paint);
        }
        public void Restore() => Native.Restore();
        public void RestoreToCount(int count) => Native.RestoreToCount(count);
        public void Translate(float dx, float dy) => Native.Translate(dx, dy);
        public void Scale(float sx, float sy) => Native.Scale(sx, sy);
        public Matrix Matrix => new Matrix { Value = Native.TotalMatrix };
        public void SetMatrix(Matrix m) => Native.SetMatrix(m.Value);
        /// <summary>
        /// Always true here; Android returns false when the clip that is left is empty.
        /// </summary>
        public bool ClipRect(float left, float top, float right, float bottom) { Native.ClipRect(new SKRect(left, top, right, bottom)); return true; }
        public void DrawColor(Color color) => Native.DrawColor(color.ToSK(), SKBlendMode.SrcOver);
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) => Native.DrawRect(new SKRect(left, top, right, bottom), paint.Native);
        public void DrawLine(float x1, float y1, float x2, float y2, Paint paint) => Native.DrawLine(x1, y1, x2, y2, paint.Native);
        public void DrawPath(Path path, Paint paint) => Native.DrawPath(path.Native, paint.Native);
        public void DrawBitmap(Bitmap bitmap, RectF src, RectF dst, Paint paint)
        {
            using (var image = SKImage.FromBitmap(bitmap.Native))
                Native.DrawImage(image, src?.ToSK() ?? new SKRect(0, 0, bitmap.Width, bitmap.Height), dst.ToSK(), new SKSamplingOptions(SKFilterMode.Linear), paint?.Native);
        }
    }
}
