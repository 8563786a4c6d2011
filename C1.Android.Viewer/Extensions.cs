/*
 * Extension helpers that test a color's alpha, apply a System.Numerics affine matrix to points and
 * rectangles, widen float arrays to doubles, and convert between Matrix3x2 and Android's 3x3
 * graphics matrix; the two matrix conversions mirror each other, so a round trip keeps the six
 * affine terms.
 */
using Android.Content;
using GrapeCity.Documents.Common;
using System.Drawing;
using System.Numerics;

namespace C1.Android.Viewer
{
    internal static class Extensions
    {
        /// <summary>
        /// Only alpha 255 counts as opaque; a color with alpha 128 is visible by IsVisible but not
        /// opaque.
        /// </summary>
        public static bool IsOpaque(this Color color)
        {
            return color.A == 255;
        }

        public static PointF Transform(this Matrix3x2 m, float x, float y)
        {
            // Vector2.Transform uses row vectors, so x' = x*M11 + y*M21 + M31; a translation of
            // (10, 20) maps (1, 1) to (11, 21).
            Vector2 p = new Vector2(x, y);
            Vector2 r = Vector2.Transform(p, m);
            return new PointF(r.X, r.Y);
        }

        public static PointF Transform(this Matrix3x2 matrix, PointF p)
        {
            Vector2 p2 = new Vector2(p.X, p.Y);
            Vector2 r = Vector2.Transform(p2, matrix);
            return new PointF(r.X, r.Y);
        }

        public static Quadrilateral Transform(this Matrix3x2 matrix, RectangleF r)
        {
            // Under rotation or skew the four corners need not stay axis-aligned, hence a
            // quadrilateral.
            return new Quadrilateral(
                matrix.Transform(new PointF(r.Left, r.Bottom)),
                matrix.Transform(new PointF(r.Left, r.Top)),
                matrix.Transform(new PointF(r.Right, r.Top)),
                matrix.Transform(new PointF(r.Right, r.Bottom)));
        }

        public static bool IsVisible(this Color color)
        {
            return color.A != 0;
        }

        public static double[] ToDoubleArray(this float[] inputArray)
        {
            if (inputArray == null)
                return null;

            double[] output = new double[inputArray.Length];
            for (int i = 0; i < inputArray.Length; i++)
            {
                output[i] = inputArray[i];
            }

            return output;
        }

        public static global::Android.Graphics.Matrix ToNativeMatrix(this Matrix3x2 m)
        {
            var matrix = new global::Android.Graphics.Matrix();

            var mArr = new float[9];
            // Android's matrix takes column vectors, so the terms go in transposed: translation
            // M31 and M32 lands at indices 2 and 5, last row 0, 0, 1.
            mArr[0] = m.M11; mArr[1] = m.M21; mArr[2] = m.M31;
            mArr[3] = m.M12; mArr[4] = m.M22; mArr[5] = m.M32;
            mArr[6] = 0; mArr[7] = 0; mArr[8] = 1;

            matrix.SetValues(mArr);

            return matrix;
        }

        public static Matrix3x2 ToMatrix3x2(this global::Android.Graphics.Matrix m)
        {
            float[] arr = new float[9];
            m.GetValues(arr);

            // Reads that layout back; perspective entries 6 to 8 are dropped.
            return new Matrix3x2(arr[0], arr[3], arr[1], arr[4], arr[2], arr[5]);
        }
    }
}
