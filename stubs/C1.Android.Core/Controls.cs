// Stand-in for the maker's Android controls (C1.Android.Core): a border, a vertical layout, a
// toggle button, path and font icons and a scroll viewer, each measuring, placing and drawing
// its content as the viewer expects.
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using SkiaSharp;

namespace C1.Android.Core
{
    public enum BorderAlignment { Inside, Center, Outside }

    /// <summary>One content view inside its border thickness and padding, on its background colour.</summary>
    public class C1Border : ViewGroup
    {
        View _content;
        C1Thickness _borderThickness;

        public C1Border(Context context) : base(context) { }

        public BorderAlignment BorderAlignment { get; set; }

        public View Content
        {
            get => _content;
            set
            {
                if (_content == value)
                    return;
                if (_content != null)
                    RemoveView(_content);
                _content = value;
                if (value != null)
                {
                    value.Parent?.RemoveView(value);
                    AddView(value);
                }
            }
        }

        public Color? BackgroundColor { get; set; }

        public Color? BorderColor { get; set; }

        public C1Thickness BorderThickness
        {
            get => _borderThickness;
            set
            {
                if (_borderThickness.Equals(value))
                    return;
                _borderThickness = value;
                OnBorderThicknessChanged();
            }
        }

        public C1Thickness Padding { get; set; }

        internal virtual void OnBorderThicknessChanged()
        {
        }

        C1Thickness Insets => new C1Thickness(_borderThickness.Left + Padding.Left, _borderThickness.Top + Padding.Top,
            _borderThickness.Right + Padding.Right, _borderThickness.Bottom + Padding.Bottom);

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var insets = Insets;
            int dw = (int)(insets.Left + insets.Right), dh = (int)(insets.Top + insets.Bottom);
            int w = dw, h = dh;
            if (_content != null && _content.Visibility != ViewStates.Gone)
            {
                _content.Measure(Shrink(widthMeasureSpec, dw), Shrink(heightMeasureSpec, dh));
                w += _content.MeasuredWidth;
                h += _content.MeasuredHeight;
            }
            SetMeasuredDimension(ResolveSize(w, widthMeasureSpec), ResolveSize(h, heightMeasureSpec));
        }

        internal static int Shrink(int measureSpec, int by)
        {
            var mode = MeasureSpec.GetMode(measureSpec);
            return mode == MeasureSpecMode.Unspecified ? measureSpec : MeasureSpec.MakeMeasureSpec(Math.Max(0, MeasureSpec.GetSize(measureSpec) - by), mode);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            if (_content == null)
                return;
            var insets = Insets;
            _content.Arrange(new C1Rect(insets.Left, insets.Top, Math.Max(0, right - left - insets.Left - insets.Right), Math.Max(0, bottom - top - insets.Top - insets.Bottom)));
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (BackgroundColor.HasValue)
                canvas.DrawColor(BackgroundColor.Value);
            var t = _borderThickness;
            if (BorderColor.HasValue && (t.Left > 0 || t.Top > 0 || t.Right > 0 || t.Bottom > 0))
            {
                using (var paint = new Paint { Color = BorderColor.Value })
                {
                    float w = Width, h = Height;
                    canvas.DrawRect(0, 0, w, (float)t.Top, paint);
                    canvas.DrawRect(0, h - (float)t.Bottom, w, h, paint);
                    canvas.DrawRect(0, 0, (float)t.Left, h, paint);
                    canvas.DrawRect(w - (float)t.Right, 0, w, h, paint);
                }
            }
        }
    }

    /// <summary>Its children top to bottom at its width; the last takes the height left.</summary>
    public class VerticalLayout : ViewGroup
    {
        public VerticalLayout(Context context) : base(context) { }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var heightMode = MeasureSpec.GetMode(heightMeasureSpec);
            int used = 0, width = 0;
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child.Visibility == ViewStates.Gone)
                    continue;
                int left = Math.Max(0, MeasureSpec.GetSize(heightMeasureSpec) - used);
                var heightSpec = heightMode == MeasureSpecMode.Unspecified ? heightMeasureSpec
                    : MeasureSpec.MakeMeasureSpec(left, i == ChildCount - 1 ? MeasureSpecMode.Exactly : MeasureSpecMode.AtMost);
                child.Measure(widthMeasureSpec, heightSpec);
                used += child.MeasuredHeight;
                width = Math.Max(width, child.MeasuredWidth);
            }
            SetMeasuredDimension(ResolveSize(width, widthMeasureSpec), ResolveSize(used, heightMeasureSpec));
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            int y = 0;
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child.Visibility == ViewStates.Gone)
                    continue;
                int h = i == ChildCount - 1 ? Math.Max(0, bottom - top - y) : child.MeasuredHeight;
                child.Arrange(new C1Rect(0, y, right - left, h));
                y += h;
            }
        }
    }

    /// <summary>A button that a tap checks or unchecks; it shows the content of its state.</summary>
    public class C1ToggleButton : C1Border
    {
        bool _isChecked;
        View _checkedContent;
        View _uncheckedContent;

        public C1ToggleButton(Context context) : base(context)
        {
            Clickable = true;
        }

        /// <summary>Raised each time IsChecked changes.</summary>
        public event EventHandler Checked;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                UpdateContent();
                Checked?.Invoke(this, EventArgs.Empty);
            }
        }

        public View CheckedContent
        {
            get => _checkedContent;
            set { _checkedContent = value; UpdateContent(); }
        }

        public View UncheckedContent
        {
            get => _uncheckedContent;
            set { _uncheckedContent = value; UpdateContent(); }
        }

        void UpdateContent() => Content = _isChecked ? _checkedContent : _uncheckedContent;

        internal override void OnClick() => IsChecked = !IsChecked;
    }

    /// <summary>An icon drawn at its render size in the foreground colour.</summary>
    public abstract class C1Icon : View
    {
        int _width, _height;

        protected C1Icon(Context context) : base(context) { }

        public void SetRenderSize(double width, double height)
        {
            _width = (int)Math.Round(width);
            _height = (int)Math.Round(height);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(ResolveSize(_width, widthMeasureSpec), ResolveSize(_height, heightMeasureSpec));
        }
    }

    /// <summary>SVG path data, drawn scaled into the render size.</summary>
    public class C1PathIcon : C1Icon
    {
        public C1PathIcon(Context context) : base(context) { }

        public string Data { get; set; }

        protected override void OnDraw(Canvas canvas)
        {
            if (string.IsNullOrEmpty(Data))
                return;
            using (var path = SKPath.ParseSvgPathData(Data))
            using (var paint = new SKPaint { Color = this.GetForeground().ToSK(), IsAntialias = true })
            {
                var bounds = path.TightBounds;
                var scale = Math.Min(Width / bounds.Width, Height / bounds.Height);
                canvas.Native.Save();
                canvas.Native.Translate((Width - bounds.Width * scale) / 2, (Height - bounds.Height * scale) / 2);
                canvas.Native.Scale(scale);
                canvas.Native.Translate(-bounds.Left, -bounds.Top);
                canvas.Native.DrawPath(path, paint);
                canvas.Native.Restore();
            }
        }
    }

    /// <summary>A text glyph, drawn to fill the render height.</summary>
    public class C1FontIcon : C1Icon
    {
        public C1FontIcon(Context context) : base(context) { }

        public string Text { get; set; }

        protected override void OnDraw(Canvas canvas)
        {
            using (var font = new SKFont(SKTypeface.Default, Height))
            using (var paint = new SKPaint { Color = this.GetForeground().ToSK(), IsAntialias = true })
            {
                font.MeasureText(Text ?? string.Empty, out var bounds);
                canvas.Native.DrawText(Text ?? string.Empty, (Width - bounds.Width) / 2 - bounds.Left, (Height - bounds.Height) / 2 - bounds.Top, SKTextAlign.Left, font, paint);
            }
        }
    }

    public class C1IconTemplate
    {
        readonly string _data;

        C1IconTemplate(string data) { _data = data; }

        public static C1IconTemplate ChevronLeft { get; } = new C1IconTemplate("M11,1 L4,8 L11,15 L13,13 L8,8 L13,3 Z");
        public static C1IconTemplate ChevronRight { get; } = new C1IconTemplate("M5,1 L12,8 L5,15 L3,13 L8,8 L3,3 Z");

        public C1Icon CreateIcon() => new C1PathIcon(global::Android.App.Application.Context) { Data = _data };
    }
}
