// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.PathReinforcementType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    public class PathReinforcementType : ElementType
    {
    }
}
