// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalAlignmentMethod): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>How an analytical end is aligned.</summary>
    public enum AnalyticalAlignmentMethod
    {
        AutoDetect, Projection, RigidBond
    }
}
