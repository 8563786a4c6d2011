// Stand-in for the Android part of the maker's Xamarin.Forms control core
// (C1.Xamarin.Forms.Core.Platform.Android): a renderer that hosts a native view for a Forms
// element, colour and thickness conversions, and one-way bindings from Forms properties to
// native dependency properties.
using System;
using System.Linq.Expressions;
using C1.Android.Core;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = global::Android.Views.View;
using AColor = global::Android.Graphics.Color;

namespace C1.Xamarin.Forms.Core.Platform.Android
{
    public static class C1CoreRenderer
    {
        public static void Init()
        {
        }
    }

    /// <summary>A view group that hosts the native view of a Forms element, laid out to fill it.</summary>
    public abstract class C1ViewRenderer<TX, TN> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TX : View where TN : AView
    {
        bool _finalized = true;

        protected C1ViewRenderer(global::Android.Content.Context context) : base(context) { }

        public TX Element { get; private set; }

        protected TX XElement => Element;

        protected TN NElement { get; private set; }

        public TN Control => NElement;

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        /// <summary>Makes the native view for the element; a former element's is finalized first.</summary>
        public void SetElement(VisualElement element)
        {
            FinalizeOnce();
            Element = (TX)element;
            NElement = CreateNativeElement();
            AddView(NElement);
            _finalized = false;
            InitializeNativeElement();
        }

        protected abstract TN CreateNativeElement();

        protected abstract void InitializeNativeElement();

        protected virtual void FinalizeNativeElement()
        {
            RemoveView(NElement);
        }

        void FinalizeOnce()
        {
            if (_finalized)
                return;
            _finalized = true;
            FinalizeNativeElement();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            NElement.Measure(widthMeasureSpec, heightMeasureSpec);
            SetMeasuredDimension(NElement.MeasuredWidth, NElement.MeasuredHeight);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            NElement.Layout(0, 0, right - left, bottom - top);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                FinalizeOnce();
            base.Dispose(disposing);
        }
    }

    public class DelegateConverter
    {
        readonly Func<object, object> _convert;

        public DelegateConverter(Func<object, object> convert) { _convert = convert; }

        public object Convert(object value) => _convert(value);
    }

    public static class XColor
    {
        /// <summary>The native colour; none for Color.Default.</summary>
        public static AColor? ToNative(Color color)
        {
            if (color == Color.Default)
                return null;
            return new AColor((int)Math.Round(color.R * 255), (int)Math.Round(color.G * 255), (int)Math.Round(color.B * 255), (int)Math.Round(color.A * 255));
        }

        public static Color FromNative(AColor? color)
        {
            return color == null ? Color.Default : Color.FromRgba(color.Value.R, color.Value.G, color.Value.B, color.Value.A);
        }
    }

    public static class XThickness
    {
        public static C1Thickness ToNative(Thickness t) => new C1Thickness(t.Left, t.Top, t.Right, t.Bottom);

        public static Thickness FromNative(C1Thickness t) => new Thickness(t.Left, t.Top, t.Right, t.Bottom);
    }

    public static class XLabel
    {
        public static void UpdateNative(global::Android.Widget.TextView native, Label label)
        {
            native.Text = label.Text;
            var color = XColor.ToNative(label.TextColor);
            if (color != null)
                native.SetTextColor(color.Value);
        }
    }

    public static class ViewExtensions
    {
        /// <summary>Sets the native property from the Forms property now and at each of its changes.</summary>
        public static void SetBinding<TX>(this AView native, DependencyProperty property, TX xelement, Expression<Func<TX, object>> xproperty, DelegateConverter converter = null)
            where TX : BindableObject
        {
            var body = xproperty.Body is UnaryExpression convert ? convert.Operand : xproperty.Body;
            var name = ((MemberExpression)body).Member.Name;
            var getter = xproperty.Compile();
            void Update() => property.SetValue(native, converter == null ? getter(xelement) : converter.Convert(getter(xelement)), true);
            Update();
            xelement.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == name)
                    Update();
            };
        }

        /// <summary>The element's native view: its renderer's, made through Platform when it has none.</summary>
        public static AView ToNative(this View view, IVisualElementRenderer parent)
        {
            var renderer = global::Xamarin.Forms.Platform.Android.Platform.GetRenderer(view)
                ?? global::Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(view, parent.View.Context);
            return renderer.View;
        }
    }
}
