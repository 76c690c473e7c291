// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LineLoadType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    public class LineLoadType : ElementType
    {
    }
}
