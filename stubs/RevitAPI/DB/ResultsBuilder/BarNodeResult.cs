// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.BarNodeResult): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>One value of one result type at a node of a bar (X: station in metres).</summary>
    public class BarNodeResult : BaseGraph
    {
        public LinearResultType ResultType { get; internal set; }
        public double X { get; internal set; }
        public double Value { get; internal set; }
    }
}
