/*
 * Holds one page's content in a bordered container whose size is the target width and height set
 * by the panel, with measure specs ignored. Its z-order rises with the total border thickness.
 */
using Android.Content;
using C1.Android.Core;
using Math = System.Math;

namespace C1.Android.Viewer
{
    class PageView : C1Border
    {
        double _targetWidth;
        double _targetHeight;
        public PageView(Context context) : base(context)
        {
            this.SetLayerType(global::Android.Views.LayerType.Hardware, null);
            BorderAlignment = BorderAlignment.Inside;
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Lollipop)
                this.OutlineProvider = null;
        }

        internal PageHolder Holder { get; set; }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Fractional targets are truncated, so 900.7 measures as 900.
            SetMeasuredDimension((int)_targetWidth, (int)_targetHeight);
        }

        internal override void OnBorderThicknessChanged()
        {
            base.OnBorderThicknessChanged();

            // The summed thickness sets the z-order, so a 1-pixel border on all four sides gives
            // 4.
            double border = BorderThickness.Left + BorderThickness.Top + BorderThickness.Right + BorderThickness.Bottom;
            this.SetZIndex((float) border);
        }

        public double TargetWidth
        {
            get => _targetWidth;
            set => _targetWidth = value;
        }

        public double TargetHeight
        {
            get => _targetHeight;
            set => _targetHeight = value;
        }
    }
}
