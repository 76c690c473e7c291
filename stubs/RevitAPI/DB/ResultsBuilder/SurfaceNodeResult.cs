// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.SurfaceNodeResult): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>One value of one result type at a node of a surface (coordinates in metres).</summary>
    public class SurfaceNodeResult : BaseGraph
    {
        public SurfaceResultType ResultType { get; internal set; }
        public double X { get; internal set; }
        public double Y { get; internal set; }
        public double Z { get; internal set; }
        public double Value { get; internal set; }
    }
}
