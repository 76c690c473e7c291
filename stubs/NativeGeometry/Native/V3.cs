// Stand-in for the maker's native geometry library (a native 3D point or vector): not the maker's code, written from the callers.
using System;

namespace BrareRio.Geometry.Native
{
  internal sealed class V3
  {
    public double x, y, z;
    public V3() { }
    public V3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
    public V3 Copy() => new V3(x, y, z);
    public void Set(V3 o) { x = o.x; y = o.y; z = o.z; }
    public static V3 operator +(V3 a, V3 b) => new V3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static V3 operator -(V3 a, V3 b) => new V3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static V3 operator *(V3 a, double f) => new V3(a.x * f, a.y * f, a.z * f);
    public double Dot(V3 o) => x * o.x + y * o.y + z * o.z;
    public V3 Cross(V3 o) => new V3(y * o.z - z * o.y, z * o.x - x * o.z, x * o.y - y * o.x);
    public double Length => Math.Sqrt(x * x + y * y + z * z);
    public V3 Unit() { double l = Length; return l > 0 ? new V3(x / l, y / l, z / l) : new V3(); }
  }
}
