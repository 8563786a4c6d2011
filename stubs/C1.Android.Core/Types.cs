// Stand-in for the maker's Android control core (C1.Android.Core): sizes, rectangles,
// thicknesses, colours and the small helpers that the viewer calls.
using System;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace C1.Android.Core
{
    public struct C1Size
    {
        public C1Size(double width, double height) { Width = width; Height = height; }

        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsEmpty => Width == 0 && Height == 0;
    }

    public struct C1Point
    {
        public C1Point(double x, double y) { X = x; Y = y; }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct C1Rect : IEquatable<C1Rect>
    {
        public static readonly C1Rect Empty = default(C1Rect);

        public C1Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }

        public C1Rect(C1Point location, C1Size size) : this(location.X, location.Y, size.Width, size.Height) { }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public bool IsEmpty => Width <= 0 || Height <= 0;

        public bool Equals(C1Rect other) => X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
        public override bool Equals(object obj) => obj is C1Rect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public static bool operator ==(C1Rect a, C1Rect b) => a.Equals(b);
        public static bool operator !=(C1Rect a, C1Rect b) => !a.Equals(b);
    }

    public struct C1Thickness
    {
        public C1Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public static class ThicknessEx
    {
        public static C1Thickness Create(double uniform) => new C1Thickness(uniform, uniform, uniform, uniform);

        public static C1Thickness Create(double left, double top, double right, double bottom) => new C1Thickness(left, top, right, bottom);

        /// <summary>Reads "8" (all sides), "8,4" (left and right, top and bottom) or "1,2,3,4" (left, top, right, bottom).</summary>
        public static bool TryParse(string text, ref C1Thickness thickness)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;
            var parts = text.Split(',');
            var values = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    return false;
            switch (values.Length)
            {
                case 1: thickness = Create(values[0]); return true;
                case 2: thickness = Create(values[0], values[1], values[0], values[1]); return true;
                case 4: thickness = Create(values[0], values[1], values[2], values[3]); return true;
                default: return false;
            }
        }
    }

    public static class ColorEx
    {
        public static Color Default => new Color(0, 0, 0, 0);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color LightGray => new Color(211, 211, 211);
        public static Color DarkGray => new Color(169, 169, 169);

        public static Color WithAlpha(this Color color, int alpha) => new Color(color.R, color.G, color.B, alpha);
    }

    public static class MathEx
    {
        /// <summary>The value kept within min and max; max itself only where inclusive.</summary>
        public static int Between(int min, int max, int value, bool inclusive)
        {
            return Math.Max(min, Math.Min(inclusive ? max : max - 1, value));
        }

        public static bool IsFinite(this double value) => double.IsFinite(value);
    }

    public enum HorizontalAlignmentEx { Left, Center, Right, Stretch }

    public enum VerticalAlignmentEx { Top, Center, Bottom, Stretch }

    public static class LabelEx
    {
        public static void SetText(TextView label, string text) => label.Text = text;
    }

    public static class EntryEx
    {
        public static void SetText(EditText entry, string text) => entry.Text = text;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class C1LicensedControlAttribute : Attribute
    {
    }

    /// <summary>The licence check. This stand-in has no licence to find and always refuses.</summary>
    public static class LicenseManager
    {
        public static void Validate(Context context)
        {
            throw new UnauthorizedAccessException("No licence for this control was found.");
        }
    }
}
