// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.SurfacePointResults): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>The results at one point of a surface.</summary>
    public class SurfacePointResults
    {
        public SurfacePointResults(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double UX { get; set; }
        public double UY { get; set; }
        public double UZ { get; set; }
        public double RX { get; set; }
        public double RY { get; set; }
        public double RZ { get; set; }
        public double Fxx { get; set; }
        public double Fyy { get; set; }
        public double Fxy { get; set; }
        public double Mxx { get; set; }
        public double Myy { get; set; }
        public double Mxy { get; set; }
        public double Qxx { get; set; }
        public double Qyy { get; set; }
    }
}
