// Stand-in for the Android framework's widgets and text input (Android.Widget, Android.Text,
// Android.Text.Method): layouts that measure and place their children, and text views that
// measure and draw their text through SkiaSharp.
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using SkiaSharp;

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassText = 1, TextFlagAutoCorrect = 0x8000 }
}

namespace Android.Text.Method
{
    public interface IKeyListener
    {
        /// <summary>The typed text less the characters that the listener does not take.</summary>
        string Filter(string typed);
    }

    public class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        readonly string _accepted;

        DigitsKeyListener(string accepted) { _accepted = accepted; }

        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener(accepted);

        public string Filter(string typed) => new string(typed.Where(c => _accepted.IndexOf(c) >= 0).ToArray());
    }
}

namespace Android.Widget
{
    /// <summary>Its children are stacked inside its padding.</summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int w = 0, h = 0;
            foreach (var child in ChildList.Where(c => c.Visibility != ViewStates.Gone))
            {
                // Children are measured unspecified, with no layout parameters or margins;
                // Android's FrameLayout measures each by its layout parameters within the parent's
                // spec, and places it by its layout gravity rather than always top-left inside the
                // padding.
                child.Measure(MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                w = Math.Max(w, child.MeasuredWidth);
                h = Math.Max(h, child.MeasuredHeight);
            }
            SetMeasuredDimension(ResolveSize(w + PaddingLeft + PaddingRight, widthMeasureSpec), ResolveSize(h + PaddingTop + PaddingBottom, heightMeasureSpec));
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            foreach (var child in ChildList.Where(c => c.Visibility != ViewStates.Gone))
                child.Layout(PaddingLeft, PaddingTop, PaddingLeft + child.MeasuredWidth, PaddingTop + child.MeasuredHeight);
        }
    }

    /// <summary>Its children in a row, left to right, placed vertically by its gravity.</summary>
    public class LinearLayout : ViewGroup
    {
        GravityFlags _verticalGravity = GravityFlags.Top;

        public LinearLayout(Context context) : base(context) { }

        public void SetVerticalGravity(GravityFlags gravity) => _verticalGravity = gravity;

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int w = 0, h = 0;
            foreach (var child in ChildList.Where(c => c.Visibility != ViewStates.Gone))
            {
                // As in FrameLayout here, children are measured unspecified and there are no
                // weights or margins; Android's LinearLayout measures them by their layout
                // parameters and shares out spare room by weight.
                child.Measure(MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                w += child.MeasuredWidth;
                h = Math.Max(h, child.MeasuredHeight);
            }
            SetMeasuredDimension(ResolveSize(w + PaddingLeft + PaddingRight, widthMeasureSpec), ResolveSize(h + PaddingTop + PaddingBottom, heightMeasureSpec));
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            int x = PaddingLeft, inner = bottom - top - PaddingTop - PaddingBottom;
            foreach (var child in ChildList.Where(c => c.Visibility != ViewStates.Gone))
            {
                int y = PaddingTop;
                // Only the layout's own gravity places each child here; on Android a child's
                // layout gravity overrides it.
                if ((_verticalGravity & GravityFlags.Bottom) == GravityFlags.Bottom)
                    y += inner - child.MeasuredHeight;
                else if ((_verticalGravity & GravityFlags.CenterVertical) == GravityFlags.CenterVertical)
                    y += (inner - child.MeasuredHeight) / 2;
                child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
                x += child.MeasuredWidth;
            }
        }
    }

    /// <summary>One line of text, measured and drawn in its size and colour inside its padding.</summary>
    public class TextView : View
    {
        string _text = string.Empty;
        float _textSize;
        int _width = -1;
        Color _textColor = new Color(0, 0, 0);

        public TextView(Context context) : base(context)
        {
            _textSize = 14 * context.Resources.DisplayMetrics.ScaledDensity;
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                SelectionStart = SelectionEnd = _text.Length;
            }
        }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }
        public GravityFlags Gravity { get; set; } = GravityFlags.Left | GravityFlags.Top;
        public TextAlignment TextAlignment { get; private set; }
        public IKeyListener KeyListener { get; set; }
        public Text.InputTypes InputType { get; set; }
        public ImeAction ImeOptions { get; set; }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetTextColor(Color color) => _textColor = color;

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            var metrics = Context.Resources.DisplayMetrics;
            _textSize = unit == ComplexUnitType.Px ? size : size * (unit == ComplexUnitType.Sp ? metrics.ScaledDensity : metrics.Density);
        }

        /// <summary>Text is always drawn on one line here.</summary>
        public void SetSingleLine(bool singleLine)
        {
        }

        /// <summary>A fixed width in pixels.</summary>
        public void SetWidth(int pixels) => _width = pixels;

        public void SetTextAlignment(TextAlignment alignment) => TextAlignment = alignment;

        public void SelectAll()
        {
            SelectionStart = 0;
            SelectionEnd = _text.Length;
        }

        /// <summary>What the keyboard types: replaces the selection, through the key listener where there is one.</summary>
        internal void Type(string typed)
        {
            if (KeyListener != null)
                typed = KeyListener.Filter(typed);
            var text = _text.Substring(0, SelectionStart) + typed + _text.Substring(SelectionEnd);
            var caret = SelectionStart + typed.Length;
            Text = text;
            SelectionStart = SelectionEnd = caret;
        }

        internal void OnEditorAction()
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(ImeOptions));
        }

        SKFont CreateFont() => new SKFont(SKTypeface.Default, _textSize);

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            using (var font = CreateFont())
            {
                var w = _width >= 0 ? _width : (int)Math.Ceiling(font.MeasureText(_text)) + PaddingLeft + PaddingRight;
                var h = (int)Math.Ceiling(font.Spacing) + PaddingTop + PaddingBottom;
                SetMeasuredDimension(ResolveSize(w, widthMeasureSpec), ResolveSize(h, heightMeasureSpec));
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            using (var font = CreateFont())
            using (var paint = new SKPaint { Color = _textColor.ToSK(), IsAntialias = true })
            {
                var textWidth = font.MeasureText(_text);
                float innerW = Width - PaddingLeft - PaddingRight, innerH = Height - PaddingTop - PaddingBottom;
                float x = PaddingLeft, y = PaddingTop;
                var horizontal = (int)Gravity & 7;
                if (TextAlignment == TextAlignment.ViewEnd || horizontal == (int)GravityFlags.Right)
                    x += innerW - textWidth;
                else if (TextAlignment == TextAlignment.Center || horizontal == (int)GravityFlags.CenterHorizontal)
                    x += (innerW - textWidth) / 2;
                // Only centre-vertical gravity moves the text here; bottom gravity still draws it
                // at the top, where Android's TextView draws it at the bottom.
                if (((int)Gravity & 0x70) == (int)GravityFlags.CenterVertical)
                    y += (innerH - font.Spacing) / 2;
                canvas.Native.DrawText(_text, x, y - font.Metrics.Ascent, SKTextAlign.Left, font, paint);
            }
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId) { ActionId = actionId; }

            public ImeAction ActionId { get; }

            public bool Handled { get; set; }
        }
    }

    /// <summary>A text view that takes the focus and what the keyboard types.</summary>
    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
            SetTextColor(new Color(0, 0, 0));
        }
    }
}
