/*
 * Converts doubles to display strings and back, with two special cases: the varies marker and
 * values below 0.001, which show as a dash. All other values go through the base unit converter in
 * both directions.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace BrareRio.Analysis.Properties {
  [Localizability(LocalizationCategory.NeverLocalize)]
  [ValueConversion(typeof(double), typeof(string))]
  public class StraightValueConverter : WPF.UnitValueConverter {
    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      if (!(value is double)) throw new ArgumentException("Unsupported Argument Type!");
      double val = (double)value;
      if (val == VariousValue.DoubleVaries) return VariousValue.StringVaries;
      // Negative values also land here, so both 0.0005 and -5.0 display as "-".
      if (val < 1.0E-3) return "-";
      return base.Convert(value, targetType, parameter, culture);
    }

    public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      string str = value as String;
      if (str != null) {
        // The varies marker converts back to the same string, not to a double.
        if (str == VariousValue.StringVaries) return VariousValue.StringVaries;
        // A dash always converts back to 0.0, so a value of 0.0005 shown as "-" returns as 0.0.
        if (str == "-") return 0.0;
      }
      return base.ConvertBack(value, targetType, parameter, culture);
    }
  }
}
