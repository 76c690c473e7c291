// Stand-in for the Revit API (Autodesk.Revit.DB.ViewFamily): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum ViewFamily
    {
        Invalid,
        ThreeDimensional,
        FloorPlan,
        Section,
    }
}
