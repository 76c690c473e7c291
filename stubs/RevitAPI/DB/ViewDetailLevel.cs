// Stand-in for the Revit API (Autodesk.Revit.DB.ViewDetailLevel): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum ViewDetailLevel
    {
        Undefined,
        Coarse,
        Medium,
        Fine,
    }
}
