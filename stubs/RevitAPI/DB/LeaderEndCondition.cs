// Stand-in for the Revit API (Autodesk.Revit.DB.LeaderEndCondition): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum LeaderEndCondition
    {
        Attached,
        Free,
    }
}
