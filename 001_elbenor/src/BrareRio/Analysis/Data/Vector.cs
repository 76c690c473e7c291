/*
 * Three public, writable components of a model direction, set together by the constructor.
 */
namespace BrareRio.Analysis.Data
{
    /// <summary>A direction of the analysis model.</summary>
    public class Vector
    {
        public double X;
        public double Y;
        public double Z;

        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
