// Stand-in for the Revit API (Autodesk.Revit.DB.SlabEdge): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class SlabEdge : Element
    {
    }
}
