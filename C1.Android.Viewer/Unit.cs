/*
 * Holds a length as a number with a unit type and converts it among document units, inches,
 * hundredths of inches, millimetres, centimetres, picas, points, twips, display units and DIPs, or
 * to and from device pixels at a given DPI. Every conversion passes through inches: the source
 * value is divided by its per-inch constant and the result multiplied by the target's. Unit names
 * are parsed through a lookup table built in the static constructor, and positive or negative
 * infinity passes through each conversion unchanged.
 */
using System;
using System.Collections.Generic;

namespace C1.Android.Viewer
{
#pragma warning disable 1591

    /// <summary>
    /// Represents a unit measure.
    /// </summary>
    internal struct Unit
    {
        #region constants
        /// <summary>
        /// Millimeter per inch.
        /// </summary>
        public const double MmPerInch = 25.4;

        /// <summary>
        /// Millimeter per inch.
        /// </summary>
        public const float MmPerInchF = 25.4f;

        /// <summary>
        /// Document units per inch.
        /// </summary>
        public const double DocumentUnitsPerInch = 300;

        /// <summary>
        /// Document units per inch.
        /// </summary>
        public const float DocumentUnitsPerInchF = 300;

        /// <summary>
        /// Points per inch.
        /// </summary>
        public const double PointsPerInch = 72;

        /// <summary>
        /// Points per inch.
        /// </summary>
        public const float PointsPerInchF = 72;

        /// <summary>
        /// Twips per inch.
        /// </summary>
        public const double TwipsPerInch = 1440;

        /// <summary>
        /// Twips per inch.
        /// </summary>
        public const float TwipsPerInchF = 1440;

        /// <summary>
        /// Picas per inch.
        /// </summary>
        public const double PicaPerInch = 6;

        /// <summary>
        /// Picas per inch.
        /// </summary>
        public const float PicaPerInchF = 6;

        /// <summary>
        /// Centimeter per inch.
        /// </summary>
        public const double CmPerInch = 2.54;

        /// <summary>
        /// Centimeter per inch.
        /// </summary>
        public const float CmPerInchF = 2.54f;

        /// <summary>
        /// Display units per inch.
        /// </summary>
        public const double DisplayPerInch = 75;

        /// <summary>
        /// Display units per inch.
        /// </summary>
        public const float DisplayPerInchF = 75;

        /// <summary>
        /// DIP per inch.
        /// </summary>
        public const double DipPerInch = 96;

        /// <summary>
        /// Zero unit.
        /// </summary>
        public static readonly Unit Zero = new Unit(0, UnitTypeEnum.Document);

        /// <summary>
        /// Default width of the line.
        /// </summary>
        public static readonly Unit LineWidth = new Unit(1, UnitTypeEnum.Point);
        /// <summary>
        /// Default width of the bold line.
        /// </summary>
        public static readonly Unit BoldLineWidth = new Unit(2, UnitTypeEnum.Point);

        /// <summary>
        /// PositiveInfinity units .
        /// </summary>
        public static readonly Unit PositiveInfinity = new Unit(double.PositiveInfinity, UnitTypeEnum.Mm);

        /// <summary>
        /// Measure units names. Used to construct units from strings.
        /// </summary>
        private static readonly string[] s_UnitsNames =
            {
                "doc",
                "in",
                "mm",
                "pc",
                "pt",
                "tw",
                "inhs",
                "dsp",
                "cm",
                "dip",
            };

        /// <summary>
        /// The table used to get Unit from the string.
        /// </summary>
        private static readonly Dictionary<string, UnitTypeEnum> s_StringToUnit;
        #endregion constants

        #region ctor

        /// <summary>
        /// Fills the parse table with the same ten names as s_UnitsNames, so parsing and
        /// UnitTypeToString use one vocabulary; Add throws if a key repeats.
        /// </summary>
        static Unit()
        {
            s_StringToUnit = new Dictionary<string, UnitTypeEnum>();
            s_StringToUnit.Add("doc", UnitTypeEnum.Document);
            s_StringToUnit.Add("in", UnitTypeEnum.Inch);
            s_StringToUnit.Add("mm", UnitTypeEnum.Mm);
            s_StringToUnit.Add("pc", UnitTypeEnum.Pica);
            s_StringToUnit.Add("pt", UnitTypeEnum.Point);
            s_StringToUnit.Add("tw", UnitTypeEnum.Twip);
            s_StringToUnit.Add("inhs", UnitTypeEnum.InHs);
            s_StringToUnit.Add("dsp", UnitTypeEnum.Display);
            s_StringToUnit.Add("cm", UnitTypeEnum.Cm);
            s_StringToUnit.Add("dip", UnitTypeEnum.Dip);
        }

        #endregion ctor

        #region object model

        /// <summary>
        /// The only place the value and type are assigned, so a Unit never changes after
        /// construction.
        /// </summary>
        public Unit(double value, UnitTypeEnum unitType)
        {
            _value = value;
            _type = unitType;
        }

        /// <summary>
        /// Converts the unit to given unit type.
        /// </summary>
        /// <param name="to">The unit to convert to.</param>
        /// <returns></returns>
        public double Convert(UnitTypeEnum to)
        {
            // Delegates to the static three-argument overload; when the target type equals the
            // stored one the stored value comes back as is.
            return Convert(_value, _type, to);
        }

        public double Value
        {
            get { return _value; }
        }

        public UnitTypeEnum Units
        {
            get { return _type; }
        }

        #endregion object model

        /// <summary>
        /// Null or empty input returns false and leaves the caller's value untouched; an unknown
        /// name also returns false, but TryGetValue then overwrites the value with the enum's
        /// default.
        /// </summary>
        public static bool StringToUnitType(string s, ref UnitTypeEnum value)
        {
            if (string.IsNullOrEmpty(s))
                return false;

            // Lowercasing makes "MM" and "Mm" parse the same as "mm".
            s = s.ToLowerInvariant();
            return s_StringToUnit.TryGetValue(s, out value);
        }

        public static string UnitTypeToString(UnitTypeEnum value)
        {
            // Indexes the names array by the enum's numeric value, so the array order must follow
            // the enum numbering; a value outside 0 to 9 throws IndexOutOfRangeException.
            return s_UnitsNames[(int)value];
        }

        /// <summary>
        /// ToString() shortcut.
        /// </summary>
        /// <param name="value">Unit to get string from.</param>
        /// <returns>Text representation.</returns>
        public static implicit operator string(Unit value)
        {
            return value.ToString();
        }

        private double _value;
        private UnitTypeEnum _type;

        /// <summary>
        /// Turns a device measure at fromDpi into the target unit: 150 pixels at 96 DPI to points
        /// is 150 * 72 / 96 = 112.5.
        /// </summary>
        public static double Convert(double value, double fromDpi, UnitTypeEnum to)
        {
            // Infinite values skip the arithmetic; NaN is not caught and stays NaN through the
            // formulas.
            if (double.IsPositiveInfinity(value) || double.IsNegativeInfinity(value))
            {
                return value;
            }

            switch (to)
            {
                case UnitTypeEnum.Document:
                    return (value * Unit.DocumentUnitsPerInch) / fromDpi;
                case UnitTypeEnum.Inch:
                    return value / fromDpi;
                case UnitTypeEnum.InHs:
                    // Hundredths of an inch use the literal 100, as there is no named constant for
                    // them.
                    return (value * 100) / fromDpi;
                case UnitTypeEnum.Mm:
                    return (value * Unit.MmPerInch) / fromDpi;
                case UnitTypeEnum.Pica:
                    return (value * Unit.PicaPerInch) / fromDpi;
                case UnitTypeEnum.Point:
                    return (value * Unit.PointsPerInch) / fromDpi;
                case UnitTypeEnum.Twip:
                    return (value * Unit.TwipsPerInch) / fromDpi;
                case UnitTypeEnum.Display:
                    return (value * Unit.DisplayPerInch) / fromDpi;
                case UnitTypeEnum.Cm:
                    return (value * Unit.CmPerInch) / fromDpi;
                case UnitTypeEnum.Dip:
                    return (value * Unit.DipPerInch) / fromDpi;
                // Any enum value outside the ten listed cases throws ArgumentException.
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Inverse of the overload above, giving device units at toDpi: 72 points at 96 DPI gives
        /// 72 / 72 * 96 = 96.
        /// </summary>
        public static double Convert(double value, UnitTypeEnum from, double toDpi)
        {
            if (double.IsPositiveInfinity(value) || double.IsNegativeInfinity(value))
            {
                return value;
            }
            switch (from)
            {
                case UnitTypeEnum.Document:
                    return (value / Unit.DocumentUnitsPerInch) * toDpi;
                case UnitTypeEnum.Inch:
                    return value * toDpi;
                case UnitTypeEnum.InHs:
                    return (value / 100) * toDpi;
                case UnitTypeEnum.Mm:
                    return (value / Unit.MmPerInch) * toDpi;
                case UnitTypeEnum.Pica:
                    return (value / Unit.PicaPerInch) * toDpi;
                case UnitTypeEnum.Point:
                    return (value / Unit.PointsPerInch) * toDpi;
                case UnitTypeEnum.Twip:
                    return (value / Unit.TwipsPerInch) * toDpi;
                case UnitTypeEnum.Display:
                    return (value / Unit.DisplayPerInch) * toDpi;
                case UnitTypeEnum.Cm:
                    return (value / Unit.CmPerInch) * toDpi;
                case UnitTypeEnum.Dip:
                    return (value / Unit.DipPerInch) * toDpi;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Converts one unit measure to other.
        /// </summary>
        /// <param name="value">Width or height to convert.</param>
        /// <param name="from">Unit type of value.</param>
        /// <param name="to">To unit type to convert from.</param>
        /// <returns>Value, converted to another unit type.</returns>
        public static double Convert(double value, UnitTypeEnum from, UnitTypeEnum to)
        {
            // Returning early when the types match avoids rounding from the divide and multiply.
            if (from == to
                || double.IsPositiveInfinity(value)
                || double.IsNegativeInfinity(value))
            {
                return value;
            }

            double result = 0;
            // First step normalizes to inches: 25.4 mm becomes 1 inch.
            switch (from)
            {
                case UnitTypeEnum.Document:
                    result = value / Unit.DocumentUnitsPerInch;
                    break;
                case UnitTypeEnum.Inch:
                    result = value;
                    break;
                case UnitTypeEnum.InHs:
                    result = value / 100;
                    break;
                case UnitTypeEnum.Mm:
                    result = value / Unit.MmPerInch;
                    break;
                case UnitTypeEnum.Pica:
                    result = value / Unit.PicaPerInch;
                    break;
                case UnitTypeEnum.Point:
                    result = value / Unit.PointsPerInch;
                    break;
                case UnitTypeEnum.Twip:
                    result = value / Unit.TwipsPerInch;
                    break;
                case UnitTypeEnum.Display:
                    result = value / Unit.DisplayPerInch;
                    break;
                case UnitTypeEnum.Cm:
                    result = value / Unit.CmPerInch;
                    break;
                case UnitTypeEnum.Dip:
                    result = value / Unit.DipPerInch;
                    break;
                default:
                    throw new ArgumentException();
            }

            // Second step scales inches to the target: 1 inch becomes 72 points, so 25.4 mm
            // converts to 72 points.
            switch (to)
            {
                case UnitTypeEnum.Document:
                    return result * Unit.DocumentUnitsPerInch;
                case UnitTypeEnum.Inch:
                    return result;
                case UnitTypeEnum.InHs:
                    return result * 100;
                case UnitTypeEnum.Mm:
                    return result * Unit.MmPerInch;
                case UnitTypeEnum.Pica:
                    return result * Unit.PicaPerInch;
                case UnitTypeEnum.Point:
                    return result * Unit.PointsPerInch;
                case UnitTypeEnum.Twip:
                    return result * Unit.TwipsPerInch;
                case UnitTypeEnum.Display:
                    return result * Unit.DisplayPerInch;
                case UnitTypeEnum.Cm:
                    return result * Unit.CmPerInch;
                case UnitTypeEnum.Dip:
                    return result * Unit.DipPerInch;
                default:
                    throw new ArgumentException();
            }
        }
    }
#pragma warning restore 1591
}
