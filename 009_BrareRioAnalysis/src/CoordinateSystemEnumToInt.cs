/*
 * Converts a nullable CoordinateSystemType to its integer value for WPF bindings and casts an
 * integer back to the enum. Input of any other type makes either direction throw
 * ArgumentException.
 */
using System;
using System.Windows.Data;
using BrareRio.DB;

namespace BrareRio.Analysis
{
  /// <summary>
  /// Represents an Feax specific implementation for converting cartesian system types to integers and back.
  /// </summary>
  [System.Windows.Localizability(System.Windows.LocalizationCategory.NeverLocalize)]
  public sealed class CoordinateSystemEnumToInt : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is CoordinateSystemType?)
      {
        return (int)(value as CoordinateSystemType?).Value;
      }
      throw new ArgumentException();
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is int?)
      {
        try
        {
          // Casting an int to an enum does not check that the value is defined, so 99 comes back
          // as an unnamed CoordinateSystemType.
          return (CoordinateSystemType?)(CoordinateSystemType)(value as int?).Value;
        }
        catch (Exception)
        { }
      }
      throw new ArgumentException();
    }
  }
}
