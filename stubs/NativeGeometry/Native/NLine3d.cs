// Stand-in for the maker's native geometry library (a native 3D line segment): not the maker's code, written from the callers.
namespace BrareRio.Geometry.Native
{
  /// <summary>Parametrised by the station: from s_start at the start to s_start + length at the end.</summary>
  internal sealed class NLine3d : NCurve3d
  {
    public V3 a = new V3(), b = new V3();
    public double s0;

    public bool Create(V3 pa, V3 pe, double sStart)
    {
      if ((pe - pa).Length <= 0)
        return false;
      a = pa.Copy(); b = pe.Copy(); s0 = sStart;
      return true;
    }

    public override int Type => TypeLine;
    public override int Samples => 1;
    public override NCurve3d Duplicate(bool deep)
    {
      var l = new NLine3d { a = a.Copy(), b = b.Copy(), s0 = s0 };
      CopyPropertiesTo(l);
      return l;
    }
    public override NInterval Domain => new NInterval(s0, s0 + (b - a).Length);

    public override void Eval(double s, out V3 p, out V3 d)
    {
      d = (b - a).Unit();
      p = a + d * (s - s0);
    }

    public override void Transform(NXform t) { a = t.OfPoint(a); b = t.OfPoint(b); }

    public override bool Reverse() { (a, b) = (b, a); return true; }
  }
}
