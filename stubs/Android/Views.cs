// Stand-in for the Android framework's views (Android.Views): Android's own measure, layout and
// draw passes, focus, clicking and attaching to the window, drawn through SkiaSharp.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }

    public static class MeasureSpec
    {
        const int ModeMask = unchecked((int)0xC0000000);

        public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | (int)mode;
        public static MeasureSpecMode GetMode(int spec) => (MeasureSpecMode)(spec & ModeMask);
        public static int GetSize(int spec) => spec & ~ModeMask;
    }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum LayerType { None = 0, Software = 1, Hardware = 2 }

    [Flags]
    public enum GravityFlags { Left = 3, Top = 48, Right = 5, Bottom = 80, CenterVertical = 16, CenterHorizontal = 1, Center = 17 }

    public enum TextAlignment { Center = 4, ViewStart = 5, ViewEnd = 6 }

    public class ViewOutlineProvider : Java.Lang.Object
    {
    }

    public class View : Java.Lang.Object
    {
        readonly List<IOnLayoutChangeListener> _layoutListeners = new List<IOnLayoutChangeListener>();
        ViewStates _visibility;
        View _focused;

        public View(Context context) { Context = context; }

        /// <summary>
        /// The attributes are ignored here; Android's View reads its standard ones, such as
        /// padding, background and visibility, from them.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }

        public ViewGroup Parent { get; internal set; }

        public View RootView => Parent == null ? this : Parent.RootView;

        public bool IsAttachedToWindow { get; private set; }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public float Alpha { get; set; } = 1;

        /// <summary>Siblings are drawn in the order of their Z, the highest last.</summary>
        public float Z { get; set; }

        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewOutlineProvider OutlineProvider { get; set; }
        internal Color? Background { get; private set; }

        public ViewStates Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                // A view that is no longer shown loses the focus.
                if (value != ViewStates.Visible && IsFocused)
                    RootView.SetFocused(null);
            }
        }

        public event EventHandler Click;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public bool IsFocused => RootView._focused == this;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
        }

        public void SetBackgroundColor(Color color) => Background = color;

        /// <summary>
        /// Ignored: OnDraw always runs here, whereas Android skips it for a view that will not draw
        /// and has no background, as a ViewGroup is by default.
        /// </summary>
        public void SetWillNotDraw(bool willNotDraw)
        {
        }

        /// <summary>
        /// Ignored: views are always drawn straight onto the given canvas here, with no software or
        /// hardware layer.
        /// </summary>
        public void SetLayerType(LayerType layerType, Paint paint)
        {
        }

        public void JumpDrawablesToCurrentState()
        {
        }

        /// <summary>The screen draws the whole tree on each Draw.</summary>
        public void Invalidate()
        {
        }

        /// <summary>The screen measures and lays out the whole tree on each Layout.</summary>
        public void RequestLayout()
        {
        }

        public bool RequestFocus()
        {
            if (!Focusable || _visibility != ViewStates.Visible)
                return false;
            RootView.SetFocused(this);
            return true;
        }

        void SetFocused(View view)
        {
            var old = _focused;
            if (old == view)
                return;
            _focused = view;
            old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
            view?.FocusChange?.Invoke(view, new FocusChangeEventArgs(true));
        }

        internal View FindFocus() => RootView._focused;

        /// <summary>
        /// Returns true even when no handler is attached; Android returns true only when a click
        /// listener was called.
        /// </summary>
        public bool PerformClick()
        {
            OnClick();
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        internal virtual void OnClick()
        {
        }

        public void AddOnLayoutChangeListener(IOnLayoutChangeListener listener) => _layoutListeners.Add(listener);

        public void RemoveOnLayoutChangeListener(IOnLayoutChangeListener listener) => _layoutListeners.Remove(listener);

        /// <summary>
        /// OnMeasure runs on every call in this stub, with no check that it set a measured size;
        /// Android can reuse the last result for the same specs and throws when OnMeasure sets no
        /// size.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(DefaultSize(0, widthMeasureSpec), DefaultSize(0, heightMeasureSpec));
        }

        /// <summary>The spec's size unless it is unspecified, then the given size.</summary>
        internal static int DefaultSize(int size, int measureSpec)
        {
            return MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);
        }

        /// <summary>The wanted size within the spec.</summary>
        internal static int ResolveSize(int size, int measureSpec)
        {
            var specSize = MeasureSpec.GetSize(measureSpec);
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.Exactly: return specSize;
                case MeasureSpecMode.AtMost: return Math.Min(size, specSize);
                default: return size;
            }
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        /// <summary>
        /// Keeps the bounds, calls OnLayout, then the layout change listeners. The listeners hear
        /// of the new bounds even when OnLayout throws, as the bounds are already set.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldL = Left, oldT = Top, oldR = Right, oldB = Bottom;
            bool changed = l != oldL || t != oldT || r != oldR || b != oldB;
            Left = l; Top = t; Right = r; Bottom = b;
            // OnLayout and the listeners run on every call here; Android calls them only when the
            // bounds changed or a layout was requested.
            try
            {
                OnLayout(changed, l, t, r, b);
            }
            finally
            {
                foreach (var listener in _layoutListeners.ToArray())
                    listener.OnLayoutChange(this, l, t, r, b, oldL, oldT, oldR, oldB);
            }
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        /// <summary>Paints the background, then OnDraw, then the children.</summary>
        public virtual void Draw(Canvas canvas)
        {
            if (Background.HasValue)
                canvas.DrawColor(Background.Value);
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void DispatchDraw(Canvas canvas)
        {
        }

        /// <summary>The deepest shown views under the point, the deepest first; the point is in this view's coordinates.</summary>
        internal virtual IEnumerable<View> HitTest(float x, float y)
        {
            if (_visibility != ViewStates.Visible || Alpha <= 0 || x < 0 || y < 0 || x >= Width || y >= Height)
                return Enumerable.Empty<View>();
            return new[] { this };
        }

        internal void DispatchAttachedToWindow()
        {
            if (IsAttachedToWindow)
                return;
            IsAttachedToWindow = true;
            OnAttachedToWindow();
            if (this is ViewGroup group)
                foreach (var child in group.ChildList.ToArray())
                    child.DispatchAttachedToWindow();
        }

        internal void DispatchDetachedFromWindow()
        {
            if (!IsAttachedToWindow)
                return;
            if (this is ViewGroup group)
                foreach (var child in group.ChildList.ToArray())
                    child.DispatchDetachedFromWindow();
            IsAttachedToWindow = false;
            OnDetachedFromWindow();
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        public interface IOnLayoutChangeListener
        {
            void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom);
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }

            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> ChildList = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ChildCount => ChildList.Count;

        public View GetChildAt(int index) => ChildList[index];

        public void AddView(View child)
        {
            // A child that already has a parent is taken here as well, and moved; Android throws
            // for it.
            ChildList.Add(child);
            child.Parent = this;
            if (IsAttachedToWindow)
                child.DispatchAttachedToWindow();
        }

        public void RemoveView(View child)
        {
            if (!ChildList.Remove(child))
                return;
            child.Parent = null;
            child.DispatchDetachedFromWindow();
        }

        public void RemoveAllViews()
        {
            foreach (var child in ChildList.ToArray())
                RemoveView(child);
        }

        /// <summary>Each shown child at its position, with its alpha, clipped to its bounds; the higher Z last.</summary>
        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (var child in ChildList.OrderBy(c => c.Z).ToArray())
                DrawChild(canvas, child, child.Left, child.Top);
        }

        internal static void DrawChild(Canvas canvas, View child, float x, float y)
        {
            if (child.Visibility != ViewStates.Visible || child.Alpha <= 0)
                return;
            var count = canvas.Save();
            canvas.Translate(x, y);
            canvas.ClipRect(0, 0, child.Width, child.Height);
            if (child.Alpha < 1)
                canvas.SaveLayerAlpha(0, 0, child.Width, child.Height, (int)Math.Round(child.Alpha * 255));
            child.Draw(canvas);
            canvas.RestoreToCount(count);
        }

        internal override IEnumerable<View> HitTest(float x, float y)
        {
            var self = base.HitTest(x, y);
            if (!self.Any())
                return self;
            foreach (var child in ChildList.OrderByDescending(c => c.Z))
            {
                var (cx, cy) = ToChild(child, x, y);
                var hit = child.HitTest(cx, cy);
                if (hit.Any())
                    return hit.Concat(self);
            }
            return self;
        }

        /// <summary>A point of this view in the child's coordinates.</summary>
        internal virtual (float, float) ToChild(View child, float x, float y) => (x - child.Left, y - child.Top);
    }
}
