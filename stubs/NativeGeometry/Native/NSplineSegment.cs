// Stand-in for the maker's native geometry library (a spline segment of a segmental Bezier function): not the maker's code, written from the callers.
namespace BrareRio.Geometry.Native
{
  /// <summary>From x_value on: y + dy t + ddy t^2/2 + dddy t^3/6, t = x - x_value.</summary>
  internal sealed class NSplineSegment
  {
    public double x_value, y_value, dy_value, ddy_value, dddy_value;
  }
}
