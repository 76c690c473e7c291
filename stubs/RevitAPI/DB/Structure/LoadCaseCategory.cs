// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LoadCaseCategory): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    public enum LoadCaseCategory
    {
        Dead,
        Live,
        Wind,
        Snow,
        RoofLive,
        Accidental,
        Temperature,
        Seismic
    }
}
