// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.MeasurementDependencyType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    public enum MeasurementDependencyType
    {
        GlobalUnitDependent,
        LoadCaseUnitDependent,
        Dependent,
        Independent,
    }
}
