using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BrareRio.WPF
{
    /// <summary>
    /// A number shown with a standard numeric format (the converter parameter, e.g. "F2"; "F"
    /// without one) and read back in the same culture.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class ValueToFormattedStringConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            string format = parameter as string;
            double d = System.Convert.ToDouble(value, culture);
            return d.ToString(string.IsNullOrEmpty(format) ? "F" : format, culture);
        }

        /// <summary>A percent format reads "12 %" back as 0.12; text that is no number leaves the source unchanged.</summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = (value as string)?.Trim();
            if (string.IsNullOrEmpty(s))
                return DependencyProperty.UnsetValue;
            bool percent = (parameter as string)?.StartsWith("P") == true;
            s = s.Replace(culture.NumberFormat.PercentSymbol, string.Empty).Trim();
            if (!double.TryParse(s, NumberStyles.Float, culture, out double d))
                return DependencyProperty.UnsetValue;
            return percent ? d / 100.0 : d;
        }
    }
}
