/*
 * Defines one varies marker per value type, plus extension methods that merge values across
 * several selected elements and write them back. Collect and CollectIndex keep a value while
 * inputs agree and replace it with the marker on the first difference. Update and UpdateIndex copy
 * a value to a target only when it is not the marker, so mixed fields stay as each element had
 * them. The ToString and TryParse helpers and the WPF converters map the markers to a localized
 * varies text for display and back again.
 */
using System;
using System.Text;
using System.Windows.Data;
using BrareRio.WPF;


namespace BrareRio.Analysis.Properties
{
    public static class VariousValue
    {
        /// <summary>
        /// Extreme values serve as markers, so a real value equal to Int32.MaxValue or
        /// Double.MaxValue is read as varies.
        /// </summary>
        public static readonly int IntVaries = Int32.MaxValue;
        public static readonly double DoubleVaries = Double.MaxValue;

        private static string _stringVaries = null;
        /// <summary>
        /// Loaded from the localized resources on first access and cached afterwards.
        /// </summary>
        public static string StringVaries { get { return (_stringVaries == null)? _stringVaries = LocalResources.Instance.GetString("STR_VARIES") : _stringVaries; } }

        /// <summary>
        /// Used by CollectIndex and UpdateIndex as the marker for selection indexes.
        /// </summary>
        public static readonly int ComboVaries = -1;
        public static readonly bool? BoolVaries = null;


        public static int Collect(this int a, int b)
        {
            if (a != b)
            {
                a = VariousValue.IntVaries;
            }
            return a;
        }

        public static double Collect(this double a, double b)
        {
            // The difference is absolute: 1.0 and 1.0008 keep 1.0, while 1.0 and 1.002 give
            // DoubleVaries.
            var del = 0.001;// tolerance; ATTENTION: depends on type of unit!!
            if (Math.Abs(a - b) > del)
            {
                a = VariousValue.DoubleVaries;
            }
            return a;
        }

        public static double Collect(this double a, double b, double tol)
        {
            if (Math.Abs(a - b) > tol)
            {
                a = VariousValue.DoubleVaries;
            }
            return a;
        }

        public static bool? Collect(this bool? a, bool b)
        {
            // null already marks a mixed value and stays null; otherwise true followed by false
            // gives null.
            if (a != VariousValue.BoolVaries && a != b)
            {
                a = VariousValue.BoolVaries;
            }
            return a;
        }

        public static string Collect(this string a, string b)
        {
            // The varies text is kept as is; otherwise "A" followed by "B" yields the varies text.
            if (a != VariousValue.StringVaries && a != b)
            {
                a = VariousValue.StringVaries;
            }
            return a;
        }

        /// <summary>
        /// Works like Collect for int but uses ComboVaries (-1) instead of Int32.MaxValue, e.g. 1
        /// and 2 give -1.
        /// </summary>
        public static int CollectIndex(this int a, int b)
        {
            if (a != b)
            {
                a = VariousValue.ComboVaries;
            }
            return a;
        }

        public static void Update(this int a, ref int b)
        {
            if (a != VariousValue.IntVaries)
            {
                b = a;
            }
        }

        public static void Update(this double a, ref double b)
        {
            if (a != VariousValue.DoubleVaries)
            {
                b = a;
            }
        }

        public static void Update(this bool? a, ref bool b)
        {
            if (a != VariousValue.BoolVaries)
            {
                // A non-null value is written as plain true or false.
                b = a == true;
            }
        }

        public static void Update(this string a, ref string b)
        {
            if (a != VariousValue.StringVaries)
            {
                b = a;
            }
        }

        public static void UpdateIndex(this int a, ref int b)
        {
            if (a != VariousValue.ComboVaries)
            {
                b = a;
            }
        }

        public static string ToString(int value)
        {
            if (value == VariousValue.IntVaries)
            {
                return StringVaries;
            }
            return value.ToString();
        }

        public static string ToString(double value)
        {
            if (value == VariousValue.DoubleVaries)
            {
                return StringVaries;
            }
            return value.ToString();
        }

        public static string ToString(string value)
        {
            return value;
        }

        public static bool TryParse(string str, out int value)
        {
            var success = true;
            // The exact localized varies text parses to the marker, e.g. Int32.MaxValue here.
            // Other text goes to the standard parser using the current culture.
            if (str == StringVaries)
            {
                value = IntVaries;
            }
            else
            {
                success = Int32.TryParse(str, out value);
            }
            return success;
        }

        public static bool TryParse(string str, out double value)
        {
            var success = true;
            if (str == StringVaries)
            {
                value = DoubleVaries;
            }
            else
            {
                success = Double.TryParse(str, out value);
            }
            return success;
        }

        public static bool TryParse(string str, out string value)
        {
            // Strings need no parsing, so any input, including the varies text, succeeds
            // unchanged.
            value = str;
            return true;
        }
    }


    /// <summary>
    /// Converter for numeric fields: ints pass through unchanged, markers become the varies text,
    /// and other doubles go to the base unit conversion. Any other type throws ArgumentException.
    /// </summary>
    public class VariousValueConverter : UnitValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var standardInt = value is Int32;
            var standardDouble = value is Double;
            if (!standardInt && !standardDouble)
            {
                throw new ArgumentException("Unsupported Argument Type!");
            }

            if (standardInt)
            {
                if ((int)value == VariousValue.IntVaries)
                {
                    return VariousValue.StringVaries;
                }
                return value;
            }

            if (standardDouble && (double)value == VariousValue.DoubleVaries)
            {
                return VariousValue.StringVaries;
            }

            return base.Convert(value, targetType, parameter, culture);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The varies text is returned as that same string rather than as a number; everything
            // else goes to the base conversion.
            if (value != null && value is String)
            {
                if ((value as string) == VariousValue.StringVaries)
                {
                    return VariousValue.StringVaries;
                }
            }

            return base.ConvertBack(value, targetType, parameter, culture);
        }
    }


    /// <summary>
    /// Formats doubles with two decimals and shows the varies text for both DoubleVaries and NaN.
    /// ConvertBack maps the varies text to DoubleVaries and unparsable text to NaN, so a bad entry
    /// such as "abc" comes back displayed as the varies text.
    /// </summary>
    public sealed class DoubleVarToString : IValueConverter
    {
        #region IValueConverter Members

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double?)
            {
                var nullHandler = value as double?;
                if (nullHandler.HasValue)
                {
                    if (Double.IsNaN(nullHandler.Value))
                    {
                        return VariousValue.StringVaries;
                    }
                    else if (nullHandler.Value == VariousValue.DoubleVaries)
                    {
                        return VariousValue.StringVaries;
                    }
                    else 
                    {
                        return nullHandler.Value.ToString("F2");
                    }
                }
                return String.Empty;
            }

            throw new ArgumentException();
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                var str = value as string;
                if (str == VariousValue.StringVaries)
                {
                    return VariousValue.DoubleVaries;
                }

                var result = double.TryParse(str, out double @double);
                if (result)
                {
                    return @double;
                }

                return Double.NaN;
            }
            throw new NotImplementedException();
        }
        #endregion
    }

    /// <summary>
    /// Reports whether a value is real rather than its type's varies marker, e.g. Int32.MaxValue
    /// gives false and 5 gives true. Unsupported types throw ArgumentException, and ConvertBack is
    /// not implemented.
    /// </summary>
    public sealed class IsNotVariousToBooleanConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool?)
            {
                var nullHandler = value as bool?;
                return nullHandler.HasValue;
            }
            if (value is int)
            {
                return !((int)value == VariousValue.IntVaries);
            }
            if (value is double)
            {
                return !((double)value == VariousValue.DoubleVaries);
            }
            if (value is string)
            {
                return (value as string) != VariousValue.StringVaries;
            }

            throw new ArgumentException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
