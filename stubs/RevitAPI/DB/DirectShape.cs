// Stand-in for the Revit API (Autodesk.Revit.DB.DirectShape): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class DirectShape : Element
    {
    }
}
