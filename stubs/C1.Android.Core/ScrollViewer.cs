// Stand-in for the maker's scroll viewer and animation (C1.Android.Core): a viewport over its
// content that scrolls and zooms through ChangeView, and an eased animation over a duration.
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace C1.Android.Core
{
    public class C1ScrollViewerViewChangedEventArgs : EventArgs
    {
    }

    public class C1ScrollViewerViewChangingEventArgs : EventArgs
    {
    }

    public class C1ScrollViewerSizeChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Its content is measured at its width and unbounded height and drawn moved by the offsets
    /// and scaled by the zoom. A user's scroll or zoom gesture reaches it as ChangeView.
    /// </summary>
    public class C1ScrollViewer : ViewGroup
    {
        public const float MinZoomFactor = 0.25f;
        public const float MaxZoomFactor = 10f;

        View _content;

        public C1ScrollViewer(Context context) : base(context) { }

        public View Content
        {
            get => _content;
            set
            {
                if (_content != null)
                    RemoveView(_content);
                _content = value;
                if (value != null)
                    AddView(value);
            }
        }

        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
        public float ZoomFactor { get; private set; } = 1;
        public double ViewportWidth { get; private set; }
        public double ViewportHeight { get; private set; }

        public event EventHandler<C1ScrollViewerViewChangedEventArgs> ViewChanged;
        public event EventHandler<C1ScrollViewerViewChangingEventArgs> ViewChanging;
        public event EventHandler<C1ScrollViewerSizeChangedEventArgs> SizeChanged;

        /// <summary>
        /// Scrolls and zooms; a null keeps a value. The zoom stays within its range and the
        /// offsets within the zoomed content. ViewChanged is raised once where anything changed.
        /// </summary>
        public bool ChangeView(double? horizontalOffset, double? verticalOffset, float? zoomFactor, bool disableAnimation)
        {
            var zoom = Math.Max(MinZoomFactor, Math.Min(MaxZoomFactor, zoomFactor ?? ZoomFactor));
            var h = Clamp(horizontalOffset ?? HorizontalOffset, (_content?.MeasuredWidth ?? 0) * zoom - ViewportWidth);
            var v = Clamp(verticalOffset ?? VerticalOffset, (_content?.MeasuredHeight ?? 0) * zoom - ViewportHeight);
            if (zoom == ZoomFactor && h == HorizontalOffset && v == VerticalOffset)
                return false;
            ZoomFactor = zoom;
            HorizontalOffset = h;
            VerticalOffset = v;
            ViewChanged?.Invoke(this, new C1ScrollViewerViewChangedEventArgs());
            return true;
        }

        static double Clamp(double value, double max) => Math.Max(0, Math.Min(Math.Max(0, max), value));

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int width = ResolveSize(0, widthMeasureSpec), height = ResolveSize(0, heightMeasureSpec);
            if (width != ViewportWidth || height != ViewportHeight)
            {
                ViewportWidth = width;
                ViewportHeight = height;
                SizeChanged?.Invoke(this, new C1ScrollViewerSizeChangedEventArgs());
            }
            _content?.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
            SetMeasuredDimension(width, height);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            _content?.Layout(0, 0, _content.MeasuredWidth, _content.MeasuredHeight);
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            if (_content == null)
                return;
            var count = canvas.Save();
            canvas.Translate(-(float)HorizontalOffset, -(float)VerticalOffset);
            canvas.Scale(ZoomFactor, ZoomFactor);
            DrawChild(canvas, _content, 0, 0);
            canvas.RestoreToCount(count);
        }

        internal override (float, float) ToChild(View child, float x, float y)
        {
            return ((float)((x + HorizontalOffset) / ZoomFactor), (float)((y + VerticalOffset) / ZoomFactor));
        }
    }

    public class C1Easing
    {
        readonly Func<double, double> _ease;

        C1Easing(Func<double, double> ease) { _ease = ease; }

        public static C1Easing CircleOut { get; } = new C1Easing(t => Math.Sqrt(1 - (t - 1) * (t - 1)));

        public double Ease(double t) => _ease(t);
    }

    /// <summary>Calls back with the eased fraction of its duration that has passed, the last time with 1.</summary>
    public class C1Animation
    {
        public TimeSpan Duration { get; set; }
        public C1Easing Easing { get; set; }

        /// <summary>Stops, without a last call, when cancelled.</summary>
        public async Task AnimateAsync(Action<double> step, CancellationToken cancellationToken)
        {
            var clock = Stopwatch.StartNew();
            while (!cancellationToken.IsCancellationRequested)
            {
                var t = Duration <= TimeSpan.Zero ? 1 : Math.Min(1, clock.Elapsed.TotalMilliseconds / Duration.TotalMilliseconds);
                step(Easing == null ? t : Easing.Ease(t));
                if (t >= 1)
                    return;
                try
                {
                    await Task.Delay(16, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }
    }
}
