using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BrareRio.WPF
{
    /// <summary>
    /// A unit value shown as text and read back through UnitHelper; the converter parameter is
    /// the unit type (e.g. "-ac["). Text that does not parse leaves the source unchanged.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class UnitValueConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            return UnitHelper.Instance.ValueStringProvider(System.Convert.ToDouble(value, culture), parameter as string ?? string.Empty);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = (value as string)?.Trim();
            if (!string.IsNullOrEmpty(s) && UnitHelper.Instance.ValueStringParser(s, parameter as string ?? string.Empty, out double d))
                return d;
            return DependencyProperty.UnsetValue;
        }
    }
}
