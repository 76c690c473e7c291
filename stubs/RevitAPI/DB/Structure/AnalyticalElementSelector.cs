// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalElementSelector): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>Which end of an analytical element.</summary>
    public enum AnalyticalElementSelector
    {
        EndOrTop
    }
}
