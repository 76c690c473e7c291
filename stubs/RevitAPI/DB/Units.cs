// Stand-in for the Revit API (Autodesk.Revit.DB.Units): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>The display units of a document, per spec; lengths default to millimetres.</summary>
    public class Units
    {
        private readonly Dictionary<string, FormatOptions> _options = new Dictionary<string, FormatOptions>();

        public Units(UnitSystem unitSystem)
        {
            _options[SpecTypeId.Length.TypeId] = new FormatOptions(unitSystem == UnitSystem.Imperial ? UnitTypeId.Feet : UnitTypeId.Millimeters);
        }

        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId)
        {
            if (!_options.TryGetValue(specTypeId.TypeId, out FormatOptions options))
            {
                options = new FormatOptions(UnitTypeId.Custom);
                _options[specTypeId.TypeId] = options;
            }
            return options;
        }

        public void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions options) => _options[specTypeId.TypeId] = options;

        public DecimalSymbol DecimalSymbol { get; set; } = DecimalSymbol.Dot;
    }
}
