/*
 * Formats analysis values for display in data grids. An attribute gives a column its caption plus
 * either a Revit unit type or a format string. A one-way converter renders values with the
 * document's unit settings, which it captures at construction. Doubles follow a unit type or
 * format string passed as the converter parameter and otherwise show three decimals; integers use
 * a format string or plain digits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

using Autodesk.Revit.DB;

using BrareRio.Analysis;

using Text = System.Text;


namespace BrareRio.Analysis
{
  public class UniversalDataColumnInfo : Attribute
  {
    public UniversalDataColumnInfo(string caption)
    {
      Caption = caption;
      UnitType = new ForgeTypeId();
    }

    public UniversalDataColumnInfo(string caption, ForgeTypeId unitType)
    {
      Caption = caption;
      UnitType = unitType;
    }

    public UniversalDataColumnInfo(string caption, string format)
    {
      Caption = caption;
      UnitType = new ForgeTypeId();
      Format = format;
    }

    public string Caption { get; set; } = string.Empty;
    public ForgeTypeId UnitType { get; set; } = new ForgeTypeId();
    public string Format = string.Empty;
  }

  public class UniversalDataColumnConverter : IUniversalDataValueConverter, IValueConverter
  {
    private Units _revitUnits;

    public UniversalDataColumnConverter(Document doc)
    {
      if (doc == null) throw new ArgumentNullException();
      _revitUnits = doc.GetUnits();
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        if (value == null) return string.Empty;

        if (value is double?)
        {
          if (parameter is ForgeTypeId)
          {
            var unitType = parameter as ForgeTypeId;
            var strVal = UnitFormatUtils.Format(_revitUnits, unitType, (double)value, false);

            // remove unit from string
            int pos = strVal.LastIndexOf(' ');
            // Strips the trailing unit label. For "12.50 m" the last space is at index 5, so the
            // result is "12.50". A string with no space, or one that starts or ends with its last
            // space, is returned unchanged.
            if (0 < pos && pos < strVal.Length - 1)
              strVal = strVal.Remove(pos);

            return strVal;
          }

          if (parameter is string)
          {
            return string.Format(parameter as string, (double)value);
          }

          // default: fixed
          return string.Format("{0:F3}", value);
        }

        if (value is int?)
        {
          if (parameter is string)
          {
            return string.Format(parameter as string, (int)value);
          }

          // default: fixed
          return string.Format("{0:D}", (int)value);
        }

        return value.ToString();
      }
      catch (Exception exc)
      {
        // A formatting error is shown as the exception message in the cell instead of reaching the
        // binding.
        return exc.Message;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    public string GetUnitLabel(ForgeTypeId unit_type)
    {
      return DocumentUnitHelper.GetUnitLabelFor(_revitUnits, unit_type);
    }
  }
}
