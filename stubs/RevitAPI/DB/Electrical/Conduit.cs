// Stand-in for the Revit API (Autodesk.Revit.DB.Electrical.Conduit): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Electrical
{
    public class Conduit : Element
    {
    }
}
