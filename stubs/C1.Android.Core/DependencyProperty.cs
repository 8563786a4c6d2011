// Stand-in for the maker's dependency properties (C1.Android.Core): a value per object over the
// property's default, with a callback before and after each change.
using System;
using System.Runtime.CompilerServices;

namespace C1.Android.Core
{
    public interface IDependencyObject
    {
    }

    public class DependencyProperty
    {
        readonly ConditionalWeakTable<object, StrongBox<object>> _values = new ConditionalWeakTable<object, StrongBox<object>>();
        readonly object _defaultValue;
        readonly Action<object, object, object> _onChanging;
        readonly Action<object, object, object> _onChanged;

        internal DependencyProperty(object defaultValue, Action<object, object, object> onChanging, Action<object, object, object> onChanged)
        {
            _defaultValue = defaultValue;
            _onChanging = onChanging;
            _onChanged = onChanged;
        }

        public object GetValue(object owner)
        {
            return _values.TryGetValue(owner, out var box) ? box.Value : _defaultValue;
        }

        /// <summary>Sets the owner's value; where it changes, the callbacks run when notify is set.</summary>
        public void SetValue(object owner, object value, bool notify)
        {
            var old = GetValue(owner);
            if (Equals(old, value))
                return;
            if (notify)
                _onChanging?.Invoke(owner, old, value);
            _values.AddOrUpdate(owner, new StrongBox<object>(value));
            if (notify)
                _onChanged?.Invoke(owner, old, value);
        }
    }

    public static class DependencyPropertyEx
    {
        public static DependencyProperty Register<TOwner, TValue>(string name, TValue defaultValue,
            Action<TOwner, TValue, TValue> onPropertyChanging = null, Action<TOwner, TValue, TValue> onPropertyChanged = null)
        {
            return new DependencyProperty(defaultValue,
                onPropertyChanging == null ? null : (Action<object, object, object>)((owner, o, n) => onPropertyChanging((TOwner)owner, (TValue)o, (TValue)n)),
                onPropertyChanged == null ? null : (Action<object, object, object>)((owner, o, n) => onPropertyChanged((TOwner)owner, (TValue)o, (TValue)n)));
        }
    }
}
