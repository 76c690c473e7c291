// Stand-in for the maker's native geometry library (a native axis-aligned bounding box): not the maker's code, written from the callers.
using System;

namespace BrareRio.Geometry.Native
{
  internal sealed class NBox
  {
    public V3 min = new V3(double.MaxValue, double.MaxValue, double.MaxValue);
    public V3 max = new V3(double.MinValue, double.MinValue, double.MinValue);
    public bool IsEmpty => min.x > max.x;

    public void Add(V3 p)
    {
      min = new V3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
      max = new V3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
    }
  }
}
