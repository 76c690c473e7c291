// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.SurfaceNodeResults): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>The support reactions at one node of a surface (coordinates in metres).</summary>
    public class SurfaceNodeResults
    {
        public SurfaceNodeResults(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double ReactionFx { get; set; }
        public double ReactionFy { get; set; }
        public double ReactionFz { get; set; }
        public double ReactionMx { get; set; }
        public double ReactionMy { get; set; }
        public double ReactionMz { get; set; }
    }
}
