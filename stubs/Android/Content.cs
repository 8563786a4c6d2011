// Stand-in for the Android framework's context, resources, styled attributes and input method
// service (Android.Content, Android.Content.Res, Android.Util, Android.App, Android.OS,
// Android.Views.InputMethods): a phone-like display of density 2 (320 dpi).
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content.Res;
using Android.Util;
using Android.Views.InputMethods;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        readonly InputMethodManager _inputMethodManager = new InputMethodManager();

        public Context(DisplayMetrics metrics)
        {
            Resources = new Resources(metrics);
            Theme = new Resources.Theme(Resources);
        }

        public Resources Resources { get; }

        public Resources.Theme Theme { get; }

        public object GetSystemService(string name)
        {
            // Any name but the input method service gives null in this stub, while Android also
            // hands out its other system services for their names.
            return name == InputMethodService ? _inputMethodManager : null;
        }
    }
}

namespace Android.App
{
    public static class Application
    {
        /// <summary>The process's context.</summary>
        public static Content.Context Context { get; } = new Content.Context(new DisplayMetrics
        {
            Density = 2,
            ScaledDensity = 2,
            DensityDpi = 320,
        });
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Lollipop = 21, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at P in this stub; on a device it is the API level that the device runs.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal Resources(DisplayMetrics metrics) { DisplayMetrics = metrics; }

        public DisplayMetrics DisplayMetrics { get; }

        public class Theme : Java.Lang.Object
        {
            readonly Resources _resources;

            internal Theme(Resources resources) { _resources = resources; }

            /// <summary>The values that the set gives for the attributes, by their index in attrs.</summary>
            public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
            {
                // Only the values written in the set are read: this stub ignores defStyleAttr,
                // defStyleRes and the theme, which Android uses for the attributes that the set
                // leaves out.
                var values = new string[attrs.Length];
                for (int i = 0; i < attrs.Length; i++)
                    set.TryGetValue(attrs[i], out values[i]);
                return new TypedArray(values, _resources.DisplayMetrics);
            }
        }
    }

    public class TypedArray : Java.Lang.Object
    {
        readonly string[] _values;
        readonly DisplayMetrics _metrics;

        internal TypedArray(string[] values, DisplayMetrics metrics)
        {
            _values = values;
            _metrics = metrics;
        }

        public Graphics.Color GetColor(int index, int defValue)
        {
            return _values[index] == null ? new Graphics.Color(defValue) : Graphics.Color.ParseColor(_values[index]);
        }

        /// <summary>A dimension in px, dp (dip) or sp, as whole pixels.</summary>
        public int GetDimensionPixelSize(int index, int defValue)
        {
            var text = _values[index];
            if (text == null)
                return defValue;
            text = text.Trim();
            var unit = text.TrimStart('-', '+', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            var value = float.Parse(text.Substring(0, text.Length - unit.Length), CultureInfo.InvariantCulture);
            switch (unit)
            {
                case "px": return (int)Math.Round(value);
                case "dp":
                case "dip": return (int)Math.Round(value * _metrics.Density);
                case "sp": return (int)Math.Round(value * _metrics.ScaledDensity);
                default: throw new FormatException("Unknown dimension: " + text);
            }
        }

        public string GetString(int index) => _values[index];

        /// <summary>
        /// Does nothing in this stub; on Android the array goes back to a pool and must not be read
        /// afterwards.
        /// </summary>
        public void Recycle()
        {
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public int DensityDpi { get; set; }
    }

    /// <summary>The attributes that a layout file gives a view, by attribute id.</summary>
    public interface IAttributeSet
    {
        bool TryGetValue(int attributeId, out string value);
    }

    /// <summary>The strings of a layout file's attributes, by attribute id (Resource.Attribute.*).</summary>
    public class AttributeSet : Dictionary<int, string>, IAttributeSet
    {
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags { Forced = 2 }

    public enum HideSoftInputFlags { NotAlways = 2 }

    public enum ImeAction { Search = 3 }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>Whether the screen's soft keyboard shows.</summary>
        internal bool SoftInputShown { get; private set; }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
            SoftInputShown = !SoftInputShown;
        }
    }
}
