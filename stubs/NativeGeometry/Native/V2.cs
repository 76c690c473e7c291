// Stand-in for the maker's native geometry library (a native 2D point or vector): not the maker's code, written from the callers.
using System;

namespace BrareRio.Geometry.Native
{
  internal sealed class V2
  {
    public double x, y;
    public V2() { }
    public V2(double x, double y) { this.x = x; this.y = y; }
    public V2 Copy() => new V2(x, y);
    public void Set(V2 o) { x = o.x; y = o.y; }
    public static V2 operator +(V2 a, V2 b) => new V2(a.x + b.x, a.y + b.y);
    public static V2 operator -(V2 a, V2 b) => new V2(a.x - b.x, a.y - b.y);
    public static V2 operator *(V2 a, double f) => new V2(a.x * f, a.y * f);
    public double Dot(V2 o) => x * o.x + y * o.y;
    public double Cross(V2 o) => x * o.y - y * o.x;
    public double Length => Math.Sqrt(x * x + y * y);
    public V2 Unit() { double l = Length; return l > 0 ? new V2(x / l, y / l) : new V2(); }
    public V2 Left() => new V2(-y, x);
  }
}
