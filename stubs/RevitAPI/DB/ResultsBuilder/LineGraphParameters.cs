// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.LineGraphParameters): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>How line graphs are read: the units of their values.</summary>
    public class LineGraphParameters
    {
        public LineGraphParameters(UnitsSystem unitsSystem) { UnitsSystem = unitsSystem; }
        public UnitsSystem UnitsSystem { get; }
    }
}
