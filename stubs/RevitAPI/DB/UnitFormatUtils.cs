// Stand-in for the Revit API (Autodesk.Revit.DB.UnitFormatUtils): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Formats internal values in the display unit the document's Units give for a spec, and parses
    /// such strings back into internal values.
    /// </summary>
    public static class UnitFormatUtils
    {
        private static readonly Dictionary<string, string> s_symbols = new Dictionary<string, string>
        {
            { UnitTypeId.Feet.TypeId, "'" },
            { UnitTypeId.Meters.TypeId, "m" },
            { UnitTypeId.Centimeters.TypeId, "cm" },
            { UnitTypeId.Millimeters.TypeId, "mm" },
            { UnitTypeId.SquareMeters.TypeId, "m²" },
            { UnitTypeId.CubicMeters.TypeId, "m³" },
            { UnitTypeId.Degrees.TypeId, "°" },
        };

        private static ForgeTypeId unitOf(Units units, ForgeTypeId specTypeId)
        {
            var unit = units.GetFormatOptions(specTypeId).GetUnitTypeId();
            return UnitUtils.IsUnit(unit) ? unit : UnitTypeId.Custom;
        }

        /// <summary>As the project's units display the value: with its unit symbol.</summary>
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing) =>
            Format(units, specTypeId, value, forEditing, new FormatValueOptions { AppendUnitSymbol = true });

        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing, FormatValueOptions options)
        {
            var unit = unitOf(units, specTypeId);
            string text = UnitUtils.ConvertFromInternalUnits(value, unit).ToString("0.###", CultureInfo.InvariantCulture);
            if (options != null && options.AppendUnitSymbol && s_symbols.TryGetValue(unit.TypeId, out string symbol))
                text += " " + symbol;
            return text;
        }

        public static bool TryParse(Units units, ForgeTypeId specTypeId, string stringToParse, out double value)
        {
            value = 0;
            if (stringToParse == null)
                return false;
            var unit = unitOf(units, specTypeId);
            string text = stringToParse.Trim();
            if (s_symbols.TryGetValue(unit.TypeId, out string symbol) && text.EndsWith(symbol))
                text = text.Substring(0, text.Length - symbol.Length).Trim();
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed))
                return false;
            value = UnitUtils.ConvertToInternalUnits(parsed, unit);
            return true;
        }
    }
}
