// Stand-in for the Revit API (Autodesk.Revit.DB.Plumbing.Pipe): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : Element
    {
    }
}
