// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture.TopographySurface): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Architecture
{
    public class TopographySurface : Element
    {
    }
}
