// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayStyleColorSettingsType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Analysis
{
    public enum AnalysisDisplayStyleColorSettingsType
    {
        GradientColor,
        SolidColorRanges
    }
}
