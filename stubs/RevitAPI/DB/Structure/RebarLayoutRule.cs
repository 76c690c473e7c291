// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.RebarLayoutRule): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    public enum RebarLayoutRule
    {
        Single,
        FixedNumber,
        MaximumSpacing,
        NumberWithSpacing,
        MinimumClearSpacing,
    }
}
