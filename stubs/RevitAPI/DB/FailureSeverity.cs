// Stand-in for the Revit API (Autodesk.Revit.DB.FailureSeverity): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum FailureSeverity
    {
        None,
        Warning,
        Error,
        DocumentCorruption
    }
}
