// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.MeasurementResultType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    public enum MeasurementResultType
    {
        Area,
        ReinforcementArea,
        Scalar,
        Vectorial,
    }
}
