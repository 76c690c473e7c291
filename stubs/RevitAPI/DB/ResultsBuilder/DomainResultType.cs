// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.DomainResultType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>The domain values a result is given at (bar parameters, control points, surface point coordinates).</summary>
    public enum DomainResultType
    {
        ParameterPoints,
        ControlPoints,
        PointBasedX,
        PointBasedY,
        PointBasedZ,

        // Point coordinates (metres) of the values that follow.
        Location_X,
        Location_Y,
        Location_Z,
    }
}
