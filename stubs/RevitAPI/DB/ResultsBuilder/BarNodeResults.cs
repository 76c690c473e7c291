// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.BarNodeResults): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>The support reactions at one node of a bar (position in metres from its start).</summary>
    public class BarNodeResults
    {
        public BarNodeResults(double position) { Position = position; }
        public double Position { get; }
        public double ReactionFx { get; set; }
        public double ReactionFy { get; set; }
        public double ReactionFz { get; set; }
        public double ReactionMx { get; set; }
        public double ReactionMy { get; set; }
        public double ReactionMz { get; set; }
    }
}
