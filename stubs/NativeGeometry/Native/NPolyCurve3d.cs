// Stand-in for the maker's native geometry library (a native composite 3D curve): not the maker's code, written from the callers.
using System;
using System.Collections.Generic;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// Segments joined one after the other. The parameter runs from s_start on, each segment
  /// taking as much of it as its own domain is long.
  /// </summary>
  internal sealed class NPolyCurve3d : NCurve3d
  {
    public readonly List<NCurve3d> curves = new List<NCurve3d>();
    public double s0;

    public override int Type => TypePoly;
    public override int Samples { get { int n = 0; foreach (var c in curves) n += c.Samples; return Math.Max(1, n); } }

    public override NCurve3d Duplicate(bool deep)
    {
      var p = new NPolyCurve3d { s0 = s0 };
      CopyPropertiesTo(p);
      foreach (var c in curves)
        p.curves.Add(deep ? c.Duplicate(true) : c);
      return p;
    }

    public double SParameter(int i)
    {
      if (i < 0 || i > curves.Count) throw new ArgumentOutOfRangeException(nameof(i));
      double s = s0;
      for (int k = 0; k < i; k++) s += curves[k].Domain.Length;
      return s;
    }

    public NInterval SegmentDomain(int i)
    {
      double s = SParameter(i);
      return new NInterval(s, s + curves[i].Domain.Length);
    }

    public override NInterval Domain => new NInterval(s0, SParameter(curves.Count));

    public void Append(NCurve3d c)
    {
      if (c is NPolyCurve3d p)
        curves.AddRange(p.curves);
      else if (c != null)
        curves.Add(c);
    }

    public override void Eval(double s, out V3 p, out V3 d)
    {
      if (curves.Count == 0) throw new InvalidOperationException("empty poly curve");
      double start = s0;
      for (int i = 0; i < curves.Count; i++)
      {
        var dom = curves[i].Domain;
        if (s <= start + dom.Length || i == curves.Count - 1)
        {
          curves[i].Eval(dom.t0 + (s - start), out p, out d);
          return;
        }
        start += dom.Length;
      }
      throw new InvalidOperationException();
    }

    public override void Transform(NXform t) { foreach (var c in curves) c.Transform(t); }

    public override bool Reverse()
    {
      curves.Reverse();
      bool ok = true;
      foreach (var c in curves) ok &= c.Reverse();
      return ok;
    }
  }
}
