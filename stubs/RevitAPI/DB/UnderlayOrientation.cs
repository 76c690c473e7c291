// Stand-in for the Revit API (Autodesk.Revit.DB.UnderlayOrientation): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum UnderlayOrientation { LookingDown, LookingUp }
}
