// Stand-in for the maker's native geometry library (a native curve offset from a master curve): not the maker's code, written from the callers.
using System;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// Follows its master at a constant offset in the master's local frame (y along the frame's Y,
  /// z along its Z), or is given by its own geometry. The variable names are kept; the stand-in
  /// has no variables to read them from, so the offsets stay constant.
  /// </summary>
  internal sealed class NSecondaryCurve3d : NCurve3d
  {
    public NCurve3d master, geometry;
    public char id;
    public double yOffset, zOffset;
    public string yVariable = "", zVariable = "";

    public override int Type => TypeSecondary;
    public override int Samples => (geometry ?? master)?.Samples ?? 1;

    public override NCurve3d Duplicate(bool deep)
    {
      var c = new NSecondaryCurve3d
      {
        master = deep ? master?.Duplicate(true) : master, geometry = deep ? geometry?.Duplicate(true) : geometry,
        id = id, yOffset = yOffset, zOffset = zOffset, yVariable = yVariable, zVariable = zVariable
      };
      CopyPropertiesTo(c);
      return c;
    }

    public override NInterval Domain => (geometry ?? master ?? throw new InvalidOperationException("secondary curve without master")).Domain;

    V3 At(double s)
    {
      var f = new NXform();
      if (!master.EvalFrame(s, 0, f))
        throw new InvalidOperationException("master curve has no frame at " + s);
      return f.OfPoint(new V3(0, yOffset, zOffset));
    }

    public override void Eval(double s, out V3 p, out V3 d)
    {
      if (geometry != null) { geometry.Eval(s, out p, out d); return; }
      if (master == null) throw new InvalidOperationException("secondary curve without master");
      p = At(s);
      var dom = Domain;
      double h = 1e-5 * Math.Max(1, dom.Length);
      double a = Math.Max(dom.t0, s - h), b = Math.Min(dom.t1, s + h);
      d = (At(b) - At(a)) * (1.0 / (b - a));
    }

    public override void Transform(NXform t) => geometry?.Transform(t);

    public override bool Reverse() => false;
  }
}
