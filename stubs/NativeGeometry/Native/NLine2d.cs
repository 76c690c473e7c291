// Stand-in for the maker's native geometry library (a native 2D line segment): not the maker's code, written from the callers.
namespace BrareRio.Geometry.Native
{
  internal sealed class NLine2d : NCurve2d
  {
    public V2 a = new V2(), b = new V2();

    public NLine2d() { }
    public NLine2d(V2 a, V2 b) { this.a = a.Copy(); this.b = b.Copy(); }

    public override int Type => 0;
    public override NCurve2d Duplicate() => new NLine2d(a, b);
    public override double Length => (b - a).Length;
    public override NInterval Domain => new NInterval(0, Length);

    public override void Eval(double s, out V2 p, out V2 d)
    {
      d = (b - a).Unit();
      p = a + d * s;
    }

    public override void Transform(NXform t) { a = t.OfPoint(a); b = t.OfPoint(b); }

    protected override int Segments(NInterval range, double tol) => 1;

    public override bool Nearest(V2 p, out double s, out double dist)
    {
      double len = Length;
      var u = (b - a).Unit();
      s = len > 0 ? System.Math.Max(0, System.Math.Min(len, (p - a).Dot(u))) : 0;
      dist = (a + u * s - p).Length;
      return true;
    }
  }
}
