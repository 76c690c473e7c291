// Stand-in for the maker's native geometry library (a vertical alignment point record, CDB_GAXD_VTB): not the maker's code, written from the callers.
namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// A point of intersection of the elevation profile: station, height, rounding radius and how
  /// the rounding is given (0 parabola of that radius, 1 circle of that radius, 2 by the tangent
  /// lengths l1 before and l2 after the point).
  /// </summary>
  internal sealed class NVtbRecord
  {
    public double station, height, radius, l1, l2;
    public int mode;
  }
}
