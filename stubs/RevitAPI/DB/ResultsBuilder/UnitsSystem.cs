// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.UnitsSystem): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    public enum UnitsSystem
    {
        Metric,
        Imperial,
        SI,
    }
}
