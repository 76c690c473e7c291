// Stand-in for the Revit API (Autodesk.Revit.DB.Ceiling): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class Ceiling : Element
    {
    }
}
