// Stand-in for the Revit API (Autodesk.Revit.DB.Electrical.CableTray): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Electrical
{
    public class CableTray : Element
    {
    }
}
