// Stand-in for the maker's view extensions (C1.Android.Core): measuring and arranging views in
// double units, children, colours, visibility and density conversion on Android views.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace C1.Android.Core
{
    public static class ViewEx
    {
        static readonly ConditionalWeakTable<View, StrongBox<Color>> s_foregrounds = new ConditionalWeakTable<View, StrongBox<Color>>();

        /// <summary>The spec's size; infinity where it is unspecified.</summary>
        public static double DoubleFromMeasureSpec(int measureSpec)
        {
            return MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? double.PositiveInfinity : MeasureSpec.GetSize(measureSpec);
        }

        static int ToMeasureSpec(double size)
        {
            return double.IsInfinity(size) ? MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified) : MeasureSpec.MakeMeasureSpec((int)Math.Max(0, size), MeasureSpecMode.AtMost);
        }

        /// <summary>Measures the view at exactly the rectangle's size, then lays it out there.</summary>
        public static void Arrange(this View view, C1Rect rect)
        {
            int l = (int)Math.Round(rect.Left), t = (int)Math.Round(rect.Top), r = (int)Math.Round(rect.Right), b = (int)Math.Round(rect.Bottom);
            view.Measure(MeasureSpec.MakeMeasureSpec(Math.Max(0, r - l), MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(Math.Max(0, b - t), MeasureSpecMode.Exactly));
            view.Layout(l, t, r, b);
        }

        /// <summary>Measures the view with the size as its limit (infinity: no limit) and gives the measured size.</summary>
        public static C1Size GetMeasureSize(this View view, C1Size availableSize)
        {
            view.Measure(ToMeasureSpec(availableSize.Width), ToMeasureSpec(availableSize.Height));
            return view.GetDesiredSize();
        }

        public static C1Size GetDesiredSize(this View view) => new C1Size(view.MeasuredWidth, view.MeasuredHeight);

        public static double GetActualWidth(this View view) => view.Width;

        public static double GetActualHeight(this View view) => view.Height;

        public static void InvalidateMeasure(this View view) => view.RequestLayout();

        public static void InvalidateArrange(this View view) => view.RequestLayout();

        public static void InvalidateDrawing(this View view) => view.Invalidate();

        /// <summary>Nothing here runs in a designer.</summary>
        public static bool IsDesignTime(this View view) => false;

        public static void SetAlpha(this View view, double alpha) => view.Alpha = (float)alpha;

        public static void SetVisible(this View view, bool visible) => view.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;

        public static bool IsVisible(this View view) => view.Visibility == ViewStates.Visible;

        public static void AddChild(this ViewGroup parent, View child) => parent.AddView(child);

        public static void RemoveChild(this ViewGroup parent, View child) => parent.RemoveView(child);

        public static void ClearChildren(this ViewGroup parent) => parent.RemoveAllViews();

        public static IEnumerable<View> Children(this ViewGroup parent) => Enumerable.Range(0, parent.ChildCount).Select(parent.GetChildAt).ToArray();

        public static void SetBackground(this View view, Color? color)
        {
            if (view is C1Border border)
                border.BackgroundColor = color;
            else if (color.HasValue)
                view.SetBackgroundColor(color.Value);
        }

        /// <summary>The colour of a view's text and icons; icons take the nearest one set on them or their parents.</summary>
        public static void SetForeground(this View view, Color color)
        {
            if (view is TextView text)
                text.SetTextColor(color);
            else
                s_foregrounds.AddOrUpdate(view, new StrongBox<Color>(color));
        }

        internal static Color GetForeground(this View view)
        {
            for (var v = view; v != null; v = v.Parent)
                if (s_foregrounds.TryGetValue(v, out var box))
                    return box.Value;
            return ColorEx.Black;
        }

        public static void SetAlignments(this View view, HorizontalAlignmentEx horizontal, VerticalAlignmentEx vertical)
        {
            if (view is TextView text)
            {
                var h = horizontal == HorizontalAlignmentEx.Center ? GravityFlags.CenterHorizontal : horizontal == HorizontalAlignmentEx.Right ? GravityFlags.Right : GravityFlags.Left;
                var v = vertical == VerticalAlignmentEx.Center ? GravityFlags.CenterVertical : vertical == VerticalAlignmentEx.Bottom ? GravityFlags.Bottom : GravityFlags.Top;
                text.Gravity = h | v;
            }
        }

        public static void SetPadding(this View view, C1Thickness padding)
        {
            view.SetPadding((int)padding.Left, (int)padding.Top, (int)padding.Right, (int)padding.Bottom);
        }

        public static void SetZIndex(this View view, float zIndex) => view.Z = zIndex;

        public static void SetUserInteractionEnabled(this View view, bool enabled) => view.Enabled = enabled;

        /// <summary>Each view is drawn clipped to its bounds; a rectangle clips no further here.</summary>
        public static void SetClipToRect(this View view, C1Rect? rect)
        {
        }

        public static bool Focus(this View view) => view.RequestFocus();

        public static float ConvertDipsToPixels(this Context context, float dips) => dips * context.Resources.DisplayMetrics.Density;

        public static C1Thickness ConvertDipsToPixels(this Context context, C1Thickness dips)
        {
            return new C1Thickness(context.ConvertDipsToPixels((float)dips.Left), context.ConvertDipsToPixels((float)dips.Top),
                context.ConvertDipsToPixels((float)dips.Right), context.ConvertDipsToPixels((float)dips.Bottom));
        }

        public static TextAlignment ToTextAlignment(this GravityFlags gravity)
        {
            switch ((int)gravity & 7)
            {
                case (int)GravityFlags.Right: return TextAlignment.ViewEnd;
                case (int)GravityFlags.CenterHorizontal: return TextAlignment.Center;
                default: return TextAlignment.ViewStart;
            }
        }
    }
}
