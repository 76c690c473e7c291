// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.PointLoadType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    public class PointLoadType : ElementType
    {
    }
}
