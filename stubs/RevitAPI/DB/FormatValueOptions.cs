// Stand-in for the Revit API (Autodesk.Revit.DB.FormatValueOptions): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>Options for UnitFormatUtils.Format: whether the unit symbol is appended.</summary>
    public class FormatValueOptions
    {
        public bool AppendUnitSymbol { get; set; }
    }
}
