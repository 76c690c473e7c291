// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalSupportType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>The kind of an analytical support: 1 point, 2 line, 3 area (0 none).</summary>
    public enum AnalyticalSupportType
    {
        None = 0,
        Point = 1,
        Line = 2,
        Area = 3
    }
}
