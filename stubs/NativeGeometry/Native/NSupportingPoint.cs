// Stand-in for the maker's native geometry library (a support point of a segmental Bezier function): not the maker's code, written from the callers.
namespace BrareRio.Geometry.Native
{
  /// <summary>type: 0 polygon corner, 1 slope dy before the point, 2 slope dy behind it, 3 slope dy on both sides, 4 smooth.</summary>
  internal sealed class NSupportingPoint
  {
    public int type;
    public double x_value, y_value, dy_value;
  }
}
