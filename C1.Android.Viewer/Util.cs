using System;
using System.Drawing;
using Android.Content;

namespace C1.Android.Viewer
{
    internal static class Util
    {
        /// <summary>
        /// The display's dots per inch.
        /// </summary>
        internal static float GetResolution(Context context)
        {
            return context.Resources.DisplayMetrics.DensityDpi;
        }
    }

    internal static class DrawingUtil
    {
        /// <summary>
        /// Widens the box given by its top-left and bottom-right corners so that it holds the point.
        /// </summary>
        internal static void UpdateCornerCoords(PointF point, ref PointF topLeft, ref PointF bottomRight)
        {
            topLeft = new PointF(Math.Min(topLeft.X, point.X), Math.Min(topLeft.Y, point.Y));
            bottomRight = new PointF(Math.Max(bottomRight.X, point.X), Math.Max(bottomRight.Y, point.Y));
        }
    }
}

namespace C1.Android.Viewer
{
    /// <summary>
    /// The same four bytes read as a float or as an int (Utilities.FastSqrt).
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    internal struct FloatIntUnion
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public float f;

        [System.Runtime.InteropServices.FieldOffset(0)]
        public int i;
    }
}
