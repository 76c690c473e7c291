// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.ResultsStatus): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    public enum ResultsStatus
    {
        NotConverged,
        Converged
    }
}
