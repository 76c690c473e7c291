// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.StructuralSections.StructuralSection): not Revit's code; the add-ins import its namespace and call none of its members.
namespace Autodesk.Revit.DB.Structure.StructuralSections
{
    public class StructuralSection
    {
    }
}
