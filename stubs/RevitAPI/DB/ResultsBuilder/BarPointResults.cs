// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.BarPointResults): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>The forces at one station of a bar (position in metres from its start).</summary>
    public class BarPointResults
    {
        public BarPointResults(double position) { Position = position; }
        public double Position { get; }
        public double Fx { get; set; }
        public double Fy { get; set; }
        public double Fz { get; set; }
        public double Mx { get; set; }
        public double My { get; set; }
        public double Mz { get; set; }
    }
}
