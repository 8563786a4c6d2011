/*
 * Per-view opacity change that an animation run interpolates from start to end.
 */
using Android.Views;
using System.Text;

namespace C1.Android.Viewer
{
    internal class FlexViewerAnimationChange
    {
        internal View Control;
        internal double OpacityStart = 1;
        internal double OpacityEnd = 1;

        /// <summary>
        /// Gives "Opacity(1=&gt;0)" when either end differs from 1, otherwise an empty string.
        /// </summary>
        public override string ToString()
        {
            var b = new StringBuilder();

            if (OpacityStart != 1 || OpacityEnd != 1)
            {
                if (b.Length > 0)
                    b.Append(", ");
                b.Append($"Opacity({OpacityStart}=>{OpacityEnd})");
            }

            return b.ToString();
        }
    }
}
