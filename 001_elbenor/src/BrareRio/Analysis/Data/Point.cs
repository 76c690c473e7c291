namespace BrareRio.Analysis.Data
{
    /// <summary>A position of the analysis model, in the model's (or the set transformation's) coordinates.</summary>
    public class Point
    {
        public double X;
        public double Y;
        public double Z;

        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
