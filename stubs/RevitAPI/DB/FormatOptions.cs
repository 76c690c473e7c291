// Stand-in for the Revit API (Autodesk.Revit.DB.FormatOptions): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>How values of one spec are shown: the unit.</summary>
    public class FormatOptions
    {
        public FormatOptions(ForgeTypeId unitTypeId)
        {
            m_unitTypeId = unitTypeId;
        }

        private ForgeTypeId m_unitTypeId;

        public ForgeTypeId GetUnitTypeId() => m_unitTypeId;

        private ForgeTypeId m_symbolTypeId = new ForgeTypeId();

        /// <summary>The unit symbol shown with values; empty for none.</summary>
        public ForgeTypeId GetSymbolTypeId() => m_symbolTypeId;

        /// <summary>The rounding of shown values, e.g. 0.01.</summary>
        public double Accuracy { get; set; } = 0.01;
    }
}
