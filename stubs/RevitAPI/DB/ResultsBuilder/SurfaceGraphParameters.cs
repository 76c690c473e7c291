// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.SurfaceGraphParameters): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>How surface graphs are read: the units of their values.</summary>
    public class SurfaceGraphParameters
    {
        public SurfaceGraphParameters(UnitsSystem unitsSystem) { UnitsSystem = unitsSystem; }
        public UnitsSystem UnitsSystem { get; }
    }
}
