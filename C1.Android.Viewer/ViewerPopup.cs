/*
 * Shows a translucent overlay with one centered text line, set through Text. It starts fully
 * transparent, sizes itself to the label's natural size and centers the label in its final bounds.
 */
using Android.Content;
using Android.Widget;
using C1.Android.Core;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;

namespace C1.Android.Viewer
{
    class ViewerPopup : ViewGroup, IDependencyObject
    {
        FlexViewer _flexViewerBase;
        TextView _label;

        C1Size _labelDesiredSize; 
        public ViewerPopup(FlexViewer flexViewerBase, Context context) : base(context)
        {
            _flexViewerBase = flexViewerBase;
            this.SetAlpha(0); 
            // The background is black at alpha 125 out of 255.
            this.SetBackground(ColorEx.Black.WithAlpha(125)); 
            _label = new TextView(context); 
            this.AddChild(_label);
            _label.SetForeground(ColorEx.White);
            _label.Text = "Page xx of xx"; 

            _label.SetAlignments(HorizontalAlignmentEx.Center, VerticalAlignmentEx.Center); 
            this.SetAlignments(HorizontalAlignmentEx.Center, VerticalAlignmentEx.Center);

        }

        internal string Text
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        { 
            var availableSize = new C1Size(double.PositiveInfinity, double.PositiveInfinity);
            // The label is measured with unbounded space, and the result is stored for layout.
            _labelDesiredSize = _label.GetMeasureSize(availableSize); 
            SetMeasuredDimension((int) _labelDesiredSize.Width, (int) _labelDesiredSize.Height);  

        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            LayoutInternal(new C1Size(right - left,  bottom - top));
        }

        void LayoutInternal(C1Size finalSize)
        {
            // The label is centered, for example a 200 by 40 label in a 300 by 80 popup lands at
            // (50, 20).
            C1Rect rect = new C1Rect((finalSize.Width - _labelDesiredSize.Width) / 2, (finalSize.Height - _labelDesiredSize.Height) / 2, _labelDesiredSize.Width, _labelDesiredSize.Height);
            _label.Arrange(rect); 
             
        }
    }
}
