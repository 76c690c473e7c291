// Stand-in for the maker's 3D-PDF writer (elbenor.pdf3d.wrapper.Face): not the maker's code, written from the callers in 012.
namespace elbenor.pdf3d.wrapper
{
    /// <summary>
    /// One triangle of a solid, given by its three corner points.
    /// </summary>
    public class Face
    {
        public Point3d[] Corners { get; private set; }

        public static Face create(Point3d a, Point3d b, Point3d c)
        {
            return new Face { Corners = new[] { a, b, c } };
        }
    }
}
