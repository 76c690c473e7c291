// Stand-in for the maker's 3D-PDF writer (elbenor.pdf3d.wrapper.Point3d): not the maker's code, written from the callers in 012.
namespace elbenor.pdf3d.wrapper
{
    /// <summary>
    /// A point of the 3D model, in the units the caller converted it to.
    /// </summary>
    public class Point3d
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public static Point3d create(double x, double y, double z)
        {
            return new Point3d { X = x, Y = y, Z = z };
        }
    }
}
