// Stand-in for the maker's Xamarin.Forms control core (C1.Xamarin.Forms.Core): bindable
// property registration, thickness and colour helpers and a bordered content view.
using System;
using Xamarin.Forms;

namespace C1.Xamarin.Forms.Core
{
    public interface IDependencyObject
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class C1LicensedControlAttribute : Attribute
    {
    }

    public static class BindablePropertyEx
    {
        public static BindableProperty Register<TOwner, TValue>(string name, TValue defaultValue = default, Action<TOwner, TValue, TValue> changed = null)
        {
            return BindableProperty.Create(name, typeof(TValue), typeof(TOwner), defaultValue,
                propertyChanged: changed == null ? null : (BindableProperty.BindingPropertyChangedDelegate)((owner, o, n) => changed((TOwner)(object)owner, (TValue)o, (TValue)n)));
        }
    }

    public static class ThicknessEx
    {
        public static Thickness Create(double uniform) => new Thickness(uniform);
    }

    public static class ColorEx
    {
        public static Color White => Color.White;
        public static Color DarkGray => Color.DarkGray;
        public static Color Default => Color.Default;

        public static void SetBackground(this VisualElement element, Color color) => element.BackgroundColor = color;
    }

    /// <summary>One content view inside a border; each change of its looks calls its On*Changed.</summary>
    public class C1Border : View
    {
        public static readonly BindableProperty ContentProperty = BindablePropertyEx.Register<C1Border, View>(nameof(Content));
        public static readonly BindableProperty BorderColorProperty = BindablePropertyEx.Register<C1Border, Color>(nameof(BorderColor), Color.Default, (b, o, n) => b.OnBorderColorChanged());
        public static readonly BindableProperty BorderThicknessProperty = BindablePropertyEx.Register<C1Border, Thickness>(nameof(BorderThickness), default, (b, o, n) => b.OnBorderThicknessChanged());
        public static readonly BindableProperty PaddingProperty = BindablePropertyEx.Register<C1Border, Thickness>(nameof(Padding), default, (b, o, n) => b.OnPaddingChanged());

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == BackgroundColorProperty.PropertyName)
                OnBackgroundChanged();
        }

        internal virtual void OnBackgroundChanged() { }
        internal virtual void OnBorderColorChanged() { }
        internal virtual void OnBorderThicknessChanged() { }
        internal virtual void OnPaddingChanged() { }
    }
}
