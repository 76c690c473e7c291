// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture.BuildingPad): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Architecture
{
    public class BuildingPad : Element
    {
    }
}
