using System.Globalization;

namespace BrareRio.WPF
{
    /// <summary>
    /// How the dialogs show, read and label unit values. A unit type is a code such as "aa[" or
    /// "u_" (a trailing "[" asks for the unit symbol, "_" for none); the host sets the three
    /// functions from the document's units. Until then values are plain numbers in the UI
    /// culture.
    /// </summary>
    public class UnitHelper
    {
        public delegate string UnitSymbolCreator(string unittype);

        public delegate string ValueStringFormatter(double value, string unittype);

        public delegate bool ValueStringParserFunction(string valstring, string unittype, out double value);

        private static UnitHelper _instance;
        public static UnitHelper Instance => _instance ?? (_instance = new UnitHelper());

        private UnitHelper()
        {
        }

        public UnitSymbolCreator UnitSymbolProvider { get; set; } = unittype => "-";

        public ValueStringFormatter ValueStringProvider { get; set; } =
            (value, unittype) => value.ToString("F3", CultureInfo.CurrentUICulture);

        public ValueStringParserFunction ValueStringParser { get; set; } =
            (string valstring, string unittype, out double value) =>
                double.TryParse(valstring, NumberStyles.Float, CultureInfo.CurrentUICulture, out value);
    }
}
