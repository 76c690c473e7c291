// Stand-in for the Revit API (Autodesk.Revit.DB.ExtrusionRoof): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class ExtrusionRoof : RoofBase
    {
    }
}
