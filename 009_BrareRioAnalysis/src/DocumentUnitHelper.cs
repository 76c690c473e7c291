/*
 * Bridges a Revit document's unit settings to the shared UnitHelper used by the WPF layer, so
 * values kept in metric base units (metres, square metres, kilonewtons, radians, Celsius) are
 * shown and entered in the document's own units. DockDocument first runs Initialize on the
 * singleton, which caches the document Units, sets the culture's separators and builds a label per
 * short unit code. It then hands three instance methods to UnitHelper as delegates. The label
 * lookup, the formatter and the parser all read the cached Units and labels, so Initialize must
 * have run before they are called. Unit codes may be wrapped in '[', '-', '_' or spaces, which are
 * trimmed off before matching.
 */
namespace BrareRio.Analysis
{
    using Autodesk.Revit.DB;
    using BrareRio.WPF;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;

    //=======================================================================
    //===  class DocumentUnitHelper
    //===    Constructs a Helper that provides unit strings and conversions
    //===    using the Revit DB's unit setting
    //=======================================================================
    public class DocumentUnitHelper
    {
        #region stripchars

        //-------------------------------------------------------------------
        private static readonly char[] strip_chars = new char[] { ' ', ',', '.', '0', '9', '8', '7', '6', '5', '4', '3', '2', '1', '"', '\'', '\\' };

        #endregion

        #region Singleton
        
        //-------------------------------------------------------------------
        private static DocumentUnitHelper _instance = null;

        //-------------------------------------------------------------------
        public static DocumentUnitHelper Instance
        {
            // Creates the instance on first read and returns that same object afterwards, so every
            // caller shares one set of cached units, labels and culture.
            get
            {
                if (_instance == null)
                {
                    _instance = new DocumentUnitHelper();
                }
                return _instance; 
            }
        }

        #endregion

        //-------------------------------------------------------------------
        private Dictionary<string, string> unit_labels_dict;

        //-------------------------------------------------------------------
        private Autodesk.Revit.DB.Units doc_units;

        //-------------------------------------------------------------------
        public Units DocumentUnits
        {
            // Returns null until Initialize has run at least once.
            get { return doc_units; }
        }

        //-------------------------------------------------------------------
        private CultureInfo culture_info = new CultureInfo("en-US", false);

        //-------------------------------------------------------------------
        //-------------------------------------------------------------------
        public void Initialize(Document doc)
        {
            // Skips all work when the document's units equal the cached ones, leaving the labels
            // and culture as they are. A different document, or changed unit settings, falls
            // through and rebuilds everything.
            if (doc_units != null && doc_units.Equals(doc.GetUnits())) { return; }
            
            // Clearing is required because the Add calls below throw on a key that already exists.
            if (unit_labels_dict != null) { unit_labels_dict.Clear(); }
            else { unit_labels_dict = new Dictionary<string, string>(); }

            this.doc_units = doc.GetUnits();
            // With AppendUnitSymbol on, formatting a zero value gives the number plus the unit
            // symbol, and the label is cut out of that text.
            FormatValueOptions format_value_options = new FormatValueOptions();
            format_value_options.AppendUnitSymbol = true;

            // Copies the document's decimal symbol into culture_info, which is used only by the
            // plain-number codes (dd, pc, ppm, F1–F4) and by the fallback parser. For example,
            // with a comma, 1234.5 formatted as "F2" gives "1234,50".
            if (doc_units.DecimalSymbol == DecimalSymbol.Dot)
            {
                System.Diagnostics.Debug.WriteLine("[UnitHelper] => Dot as decimal symbol");
                this.culture_info.NumberFormat.NumberDecimalSeparator = ".";
                this.culture_info.NumberFormat.NumberGroupSeparator = ",";
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("[UnitHelper] => Comma as decimal symbol");
                this.culture_info.NumberFormat.NumberDecimalSeparator = ",";
                this.culture_info.NumberFormat.NumberGroupSeparator = ".";
            }

            // Formats zero with its symbol and trims strip_chars (space, comma, dot, digits, both
            // quote marks, backslash) from both ends, so text like "0 mm" leaves just "mm". A
            // symbol made only of these characters ends up as an empty label.
            string ustring_length = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Length, 0, true, format_value_options).Trim(strip_chars);
            string ustring_area = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Area, 0, true, format_value_options).Trim(strip_chars);
            string ustring_volume = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Volume, 0, true, format_value_options).Trim(strip_chars);
            string ustring_displacement = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Displacement, 0, true, format_value_options).Trim(strip_chars);
            string ustring_angle = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Angle, 0, true, format_value_options).Trim(strip_chars);
            string ustring_force = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Force, 0, true, format_value_options).Trim(strip_chars);
            string ustring_moment = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Moment, 0, true, format_value_options).Trim(strip_chars);
            string ustring_section = UnitFormatUtils.Format(this.doc_units, SpecTypeId.SectionProperty, 0, true, format_value_options).Trim(strip_chars);
            string ustring_pspc = UnitFormatUtils.Format(this.doc_units, SpecTypeId.PointSpringCoefficient, 0, true, format_value_options).Trim(strip_chars);
            string ustring_lspc = UnitFormatUtils.Format(this.doc_units, SpecTypeId.LineSpringCoefficient, 0, true, format_value_options).Trim(strip_chars);
            string ustring_rpspc = UnitFormatUtils.Format(this.doc_units, SpecTypeId.RotationalPointSpringCoefficient, 0, true, format_value_options).Trim(strip_chars);
            string ustring_rlspc = UnitFormatUtils.Format(this.doc_units, SpecTypeId.RotationalLineSpringCoefficient, 0, true, format_value_options).Trim(strip_chars);
            string ustring_temperature = UnitFormatUtils.Format(this.doc_units, SpecTypeId.HvacTemperature, 0, true, format_value_options).Trim(strip_chars);

            // Keys are the short codes accepted by UnitSymbolCreator and the formatter. Codes such
            // as "p", "dd", "pc", "ppm" and "F1"–"F4" get no entry, so they have no label.
            unit_labels_dict.Add("L", ustring_length);
            unit_labels_dict.Add("A", ustring_area);
            unit_labels_dict.Add("al", UnitFormatUtils.Format(this.doc_units, SpecTypeId.ReinforcementLength, 0, true, format_value_options).Trim(strip_chars));
            unit_labels_dict.Add("ad", UnitFormatUtils.Format(this.doc_units, SpecTypeId.BarDiameter, 0, true, format_value_options).Trim(strip_chars));
            unit_labels_dict.Add("as", UnitFormatUtils.Format(this.doc_units, SpecTypeId.ReinforcementSpacing, 0, true, format_value_options).Trim(strip_chars));
            unit_labels_dict.Add("ac", UnitFormatUtils.Format(this.doc_units, SpecTypeId.ReinforcementCover, 0, true, format_value_options).Trim(strip_chars));
            unit_labels_dict.Add("aa", UnitFormatUtils.Format(this.doc_units, SpecTypeId.ReinforcementArea, 0, true, format_value_options).Trim(strip_chars));
            unit_labels_dict.Add("cw", UnitFormatUtils.Format(this.doc_units, SpecTypeId.CrackWidth, 0, true, format_value_options).Trim(strip_chars));
            unit_labels_dict.Add("V", ustring_volume);
            unit_labels_dict.Add("s", UnitFormatUtils.Format(this.doc_units, SpecTypeId.SectionDimension, 0, true, format_value_options).Trim(strip_chars)); ;
            unit_labels_dict.Add("u", ustring_displacement);
            unit_labels_dict.Add("o", ustring_angle);
            // "N" and "Q" both map to the force label. The formatter and parser treat them alike
            // as well.
            unit_labels_dict.Add("N", ustring_force);
            unit_labels_dict.Add("Q", ustring_force);
            unit_labels_dict.Add("M", ustring_moment);
            unit_labels_dict.Add("P", UnitFormatUtils.Format(this.doc_units, SpecTypeId.AreaForce, 0, true, format_value_options).Trim(strip_chars));
            // Spring coefficients formatted earlier are stored under the CF/CFL/CM/CML codes.
            unit_labels_dict.Add("CF", ustring_pspc); //CF = spring coefficient, CM = rotational spring coefficient
            unit_labels_dict.Add("CFL", ustring_lspc);
            unit_labels_dict.Add("CM", ustring_rpspc);
            unit_labels_dict.Add("CML", ustring_rlspc);
            unit_labels_dict.Add("T", ustring_temperature);
        }

        //-------------------------------------------------------------------
        public static void DockDocument(Document doc)
        {
            // Initialize the Singleton Instance
            DocumentUnitHelper.Instance.Initialize(doc);

            // Binds the delegate to the singleton, so later document changes only need Initialize
            // again; the delegates read the refreshed fields at call time.
            UnitHelper.Instance.UnitSymbolProvider = new UnitHelper.UnitSymbolCreator(Instance.UnitSymbolCreator);

            UnitHelper.Instance.ValueStringProvider = new UnitHelper.ValueStringFormatter(Instance.ValueStringFormatter);

            UnitHelper.Instance.ValueStringParser = new UnitHelper.ValueStringParserFunction(Instance.ValueStringParser);
        }

        /// <summary>
        /// Gives the unit label according to a revit doc object, and the UnityType for this value, defined by BrareRio
        /// </summary>
        public static string GetUnitLabelFor (Units doc_units, ForgeTypeId unit_type)
        {
            // An empty ForgeTypeId gives an empty string instead of being formatted. This static
            // method formats zero afresh on each call and does not use the cached labels.
            if (!unit_type.Empty())
            {
                var format_value_options = new FormatValueOptions();
                format_value_options.AppendUnitSymbol = true;
                return UnitFormatUtils.Format(doc_units, unit_type, 0, true, format_value_options).Trim(strip_chars);
            }

            return string.Empty;
        }
        // BEGIN API function delegates for FEA UnitHelper

        //-------------------------------------------------------------------
        public string UnitSymbolCreator(string unittype)
        {
            try
            {
                // Trims decoration from both ends, so "[L[" and "M_" become "L" and "M".
                string utype = unittype.Trim('[', '-', '_', ' ');
                // Returns "-" for any code without a registered label, and also before Initialize
                // has built the dictionary.
                if (unit_labels_dict != null && unit_labels_dict.ContainsKey(utype))
                {
                    return unit_labels_dict[utype];
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine("UnitSymbolCreator: No Unit string registered for Property '" + unittype + "'");
                    return "-";
                }
            }
            catch (Exception e)
            {
                // Logs and rethrows, so failures such as a null unittype reach the caller
                // unchanged.
                System.Diagnostics.Debug.WriteLine("UnitSymbolCreator: No Unit found for Property '" + unittype + "'");
                throw;
            }
        }

        //UnitHelper.ValueStringFormatter
        //-------------------------------------------------------------------
        public string ValueStringFormatter(double value, string unittype)
        {
            double ivalue; // internal unit value (BrareRio UI Model presumes meters, square meters, cubic meters)
            string output = string.Empty;

            // Flags are read from the raw code before trimming. A trailing '[' keeps the symbol. A
            // trailing '_' also formats with the symbol, which is then cut off at the end of the
            // method. Any other ending formats the number without a symbol.
            bool include_unit_symbol = unittype.EndsWith("[");
            bool remove_unit_symbol = unittype.EndsWith("_");
            // Digit grouping is always requested; whether separators appear depends on the
            // document's format settings.
            bool include_grouping = true;

            var format_opts = new FormatValueOptions()
            {
                AppendUnitSymbol = (include_unit_symbol || remove_unit_symbol)
            };

            // Each case converts from the metric unit the caller uses into Revit internal units,
            // then formats with the document's settings for that spec. For example, 1.0 for "L"
            // becomes about 3.28084 internal feet and is shown in whatever length unit the
            // document uses.
            string utype = unittype.Trim('[', '-', '_', ' ');
            switch (utype)
            {
                case "L":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Meters);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Length, ivalue, include_grouping, format_opts);
                    break;
                case "A":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.SquareMeters);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Area, ivalue, include_grouping, format_opts);
                    break;
                case "al":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Meters);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.ReinforcementLength, ivalue, include_grouping, format_opts);
                    break;
                case "ad":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Meters);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.BarDiameter, ivalue, include_grouping, format_opts);
                    break;
                case "as":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Meters);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.ReinforcementSpacing, ivalue, include_grouping, format_opts);
                    break;
                case "ac":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Meters);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.ReinforcementCover, ivalue, include_grouping, format_opts);
                    break;
                case "aa":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.SquareMeters);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.ReinforcementArea, ivalue, include_grouping, format_opts);
                    break;
                case "cw":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Meters);

                    // For crack width, when the stored unit is not the one compared here and the
                    // accuracy is coarser than 0.0001, the accuracy is tightened to 0.0001. It is
                    // written back into the cached Units object, so later crack-width formatting
                    // keeps the finer accuracy.
                    FormatOptions fopts_cw = doc_units.GetFormatOptions(SpecTypeId.CrackWidth);
                    if (fopts_cw.GetUnitTypeId() != SymbolTypeId.Mm && fopts_cw.Accuracy > 0.0001)
                    {
                        fopts_cw.Accuracy = 0.0001;
                        doc_units.SetFormatOptions(SpecTypeId.CrackWidth, fopts_cw);
                    }
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.CrackWidth, ivalue, include_grouping, format_opts);
                    break;
                case "V":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.CubicMeters);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Volume, ivalue, include_grouping, format_opts);
                    break;
                case "s":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Meters);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.SectionDimension, ivalue, include_grouping, format_opts);
                    break;
                case "u":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Meters);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Displacement, ivalue, include_grouping, format_opts);
                    break;
                case "o":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Radians);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Angle, ivalue, include_grouping, format_opts);
                    break;
                case "N":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Kilonewtons);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Force, ivalue, include_grouping, format_opts);
                    break;
                case "Q":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Kilonewtons);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Force, ivalue, include_grouping, format_opts);
                    break;
                case "M":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.KilonewtonMeters);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Moment, ivalue, include_grouping, format_opts);
                    break;
                case "P":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.KilonewtonsPerSquareMeter);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.AreaForce, ivalue, include_grouping, format_opts);
                    break;
                case "p":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Megapascals);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.Stress, ivalue, include_grouping, format_opts);
                    break;
                case "CF":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.KilonewtonsPerMeter);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.PointSpringCoefficient, ivalue, include_grouping, format_opts);
                    break;
                case "CFL":
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.KilonewtonsPerSquareMeter);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.LineSpringCoefficient, ivalue, include_grouping, format_opts);
                    break;
                case "CM":
                    // The input is scaled by π/180 before being read as kN·m per degree, so 180
                    // becomes π ≈ 3.1416. The parser applies 180/π to the parsed value, so
                    // formatting and then parsing returns the original number.
                    ivalue = UnitUtils.ConvertToInternalUnits(value * (Math.PI / 180.0), UnitTypeId.KilonewtonMetersPerDegree);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.RotationalPointSpringCoefficient, ivalue, include_grouping, format_opts);
                    break;
                case "CML":
                    ivalue = UnitUtils.ConvertToInternalUnits(value * (Math.PI / 180.0), UnitTypeId.KilonewtonMetersPerDegreePerMeter);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.RotationalLineSpringCoefficient, ivalue, include_grouping, format_opts);
                    break;
                case "T":
                    // Celsius is converted with its offset to the internal temperature unit, not
                    // only scaled.
                    ivalue = UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Celsius);
                    output = UnitFormatUtils.Format(this.doc_units, SpecTypeId.HvacTemperature, ivalue, include_grouping, format_opts);
                    break;
                case "dd":
                    // Plain-number codes skip Revit formatting and use culture_info. For example,
                    // 1.234 gives "1.23 d", or "1,23 d" when the document uses a comma.
                    output = value.ToString("0.## 'd'", culture_info); //d=delta as in delta-u
                    break;
                case "pc":
                    output = value.ToString("#0.### '%", culture_info);
                    break;
                case "ppm":
                    // 2.5 gives "2.5 ‰", with up to three decimals.
                    output = value.ToString("#0.### '‰'", culture_info);
                    break;
                case "F1":
                case "F2":
                case "F3":
                case "F4":
                    // The code itself is a .NET fixed-point format string; for example, 3.14159
                    // with "F2" gives "3.14".
                    output = value.ToString(utype, culture_info);
                    break;
                default:
                    // Unknown codes use the thread's current culture rather than culture_info,
                    // with no unit conversion.
                    output = value.ToString();
                    break;
            }

            

            // A code ending in "_" was formatted with its symbol, so the symbol is cut off here
            // and any space before it is trimmed. For example, "12.50 mm" with the label "mm"
            // (length 2) becomes Remove(8 - 2 = 6), trimmed to "12.50". This only happens for
            // codes that have a label entry.
            if (remove_unit_symbol && unit_labels_dict.ContainsKey(utype))
            {
                int length = unit_labels_dict[utype].Length;
                if (length > 0)
                {
                    return output.Remove(output.Length - length).TrimEnd();
                }
            }

            return output;
        }

        //-------------------------------------------------------------------
        public bool ValueStringParser(string valstring, string unittype, out double value)
        {
            // value stays NaN whenever parsing fails or the code matches no case that succeeds.
            value = double.NaN;
            bool parse_success = false;
            double ivalue = 0.0; // internal unit value (BrareRio UI Model presumes meters, square meters, cubic meters)

            string utype = unittype.Trim('[', '-', '_', ' ');
            switch (utype)
            {
                case "L":
                    // TryParse reads the text under the document's length settings into internal
                    // units, which are then converted to metres. For example, in a millimetre
                    // document "1000" yields 1.0.
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.Length, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Meters); }
                    break;
                case "A":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.Area, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.SquareMeters); }
                    break;
                case "al":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.ReinforcementLength, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Meters); }
                    break;
                case "ad":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.BarDiameter, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Meters); }
                    break;
                case "as":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.ReinforcementSpacing, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Meters); }
                    break;
                case "ac":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.ReinforcementCover, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Meters); }
                    break;
                case "aa":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.ReinforcementArea, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.SquareMeters); }
                    break;
                case "cw":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.CrackWidth, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Meters); }
                    break;
                case "V":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.Volume, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.CubicMeters); }
                    break;
                case "s":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.SectionDimension, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Meters); }
                    break;
                case "u":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.Displacement, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Meters); }
                    break;
                case "o":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.Angle, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Radians); }
                    break;
                case "N":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.Force, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Kilonewtons); }
                    break;
                case "Q":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.Force, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Kilonewtons); }
                    break;
                case "M":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.Moment, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.KilonewtonMeters); }
                    break;
                case "P":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.AreaForce, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.KilonewtonsPerSquareMeter); }
                    break;
                case "p":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.Stress, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Megapascals); }
                    break;
                case "CF":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.PointSpringCoefficient, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.KilonewtonsPerMeter); }
                    break;
                case "CFL":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.LineSpringCoefficient, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.KilonewtonsPerSquareMeter); }
                    break;
                case "CM":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.RotationalPointSpringCoefficient, valstring, out ivalue);
                    // Reverses the π/180 scaling done by the formatter for the same code.
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue * (180 / Math.PI), UnitTypeId.KilonewtonMetersPerDegree); }
                    break;
                case "CML":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.RotationalLineSpringCoefficient, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue * (180 / Math.PI), UnitTypeId.KilonewtonMetersPerDegreePerMeter); }
                    break;
                case "T":
                    parse_success = UnitFormatUtils.TryParse(doc_units, SpecTypeId.HvacTemperature, valstring, out ivalue);
                    if (parse_success) { value = UnitUtils.ConvertFromInternalUnits(ivalue, UnitTypeId.Celsius); }
                    break;
                case "dd":
                case "pc":
                case "ppm":
                    // Turns either separator into the document's decimal separator, so a user
                    // typing "1,5" or "1.5" gets the same value.
                    string valstring2 = (culture_info.NumberFormat.NumberDecimalSeparator == ".") ? valstring.Replace(',', '.') : valstring.Replace('.', ',');
                    // Keeps only the leading run of digits, spaces, dots and commas, dropping a
                    // suffix such as "%" or "d". For example, "12.5 %" becomes "12.5 ".
                    String input = new String(valstring2.TakeWhile(c => char.IsDigit(c) || c == ' ' || c == '.' || c == ',').ToArray());
                    // NumberStyles.Float accepts surrounding whitespace, a decimal point and an
                    // exponent, but no group separators. The result is returned as is, with no
                    // unit conversion.
                    parse_success = double.TryParse(input, System.Globalization.NumberStyles.Float, culture_info, out ivalue);
                    if (parse_success) { value = ivalue; }
                    break;
                default:
                    string valstring3 = (culture_info.NumberFormat.NumberDecimalSeparator == ".") ? valstring.Replace(',', '.') : valstring.Replace('.', ',');
                    // Same separator mapping as above but without cutting off trailing text, so
                    // input with a unit suffix fails here.
                    parse_success = double.TryParse(valstring3, System.Globalization.NumberStyles.Float, culture_info, out ivalue);
                    if (parse_success) { value = ivalue; }
                    break;
            }

            return parse_success;
        }
    }
}
