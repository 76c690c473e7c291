// Stand-in for the Revit API (Autodesk.Revit.DB.Panel): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class Panel : FamilyInstance
    {
    }
}
