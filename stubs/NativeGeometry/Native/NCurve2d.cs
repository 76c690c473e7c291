// Stand-in for the maker's native geometry library (the native 2D curve base): not the maker's code, written from the callers.
using System;
using System.Collections.Generic;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// A plane curve parametrised by its arc length over domain(). Evaluation mode 0 takes the
  /// parameter as it is, mode 1 takes it normalised to [0, 1] over the domain.
  /// </summary>
  internal abstract class NCurve2d
  {
    public const double DefaultTolerance = 1e-3;

    public abstract int Type { get; }
    public abstract NCurve2d Duplicate();
    public abstract NInterval Domain { get; }
    public abstract double Length { get; }
    /// <summary>Point and first derivative at the (absolute) parameter s.</summary>
    public abstract void Eval(double s, out V2 p, out V2 d);
    public abstract void Transform(NXform t);
    /// <summary>Parameter steps small enough for the chord to stay within tol of the curve.</summary>
    protected abstract int Segments(NInterval range, double tol);

    public double ToAbsolute(double s, int mode) => mode == 1 ? Domain.t0 + s * Domain.Length : s;

    public bool Eval(double s, int mode, V2 p, V2 d)
    {
      var dom = Domain;
      s = ToAbsolute(s, mode);
      const double eps = 1e-9;
      if (s < dom.t0 - eps * Math.Max(1, Math.Abs(dom.t0)) || s > dom.t1 + eps * Math.Max(1, Math.Abs(dom.t1)))
        return false;
      Eval(s, out V2 pp, out V2 dd);
      p?.Set(pp);
      d?.Set(dd);
      return true;
    }

    public V2 StartPoint { get { Eval(Domain.t0, out V2 p, out _); return p; } }
    public V2 EndPoint { get { Eval(Domain.t1, out V2 p, out _); return p; } }
    public V2 DirectionAtStart { get { Eval(Domain.t0, out _, out V2 d); return d.Unit(); } }
    public V2 DirectionAtEnd { get { Eval(Domain.t1, out _, out V2 d); return d.Unit(); } }

    /// <summary>Closest point: the nearest sample of a fine polygon, refined by Newton steps.</summary>
    public virtual bool Nearest(V2 p, out double s, out double dist)
    {
      var dom = Domain;
      int n = Math.Max(16, Segments(dom, DefaultTolerance) * 4);
      s = dom.t0; dist = double.MaxValue;
      for (int i = 0; i <= n; i++)
      {
        double t = dom.t0 + dom.Length * i / n;
        Eval(t, out V2 q, out _);
        double d = (q - p).Length;
        if (d < dist) { dist = d; s = t; }
      }
      for (int it = 0; it < 20; it++)
      {
        Eval(s, out V2 q, out V2 dq);
        double dd = dq.Dot(dq);
        if (dd < 1e-30) break;
        double step = (p - q).Dot(dq) / dd;
        s = Math.Max(dom.t0, Math.Min(dom.t1, s + step));
        if (Math.Abs(step) < 1e-12) break;
      }
      Eval(s, out V2 f, out _);
      dist = (f - p).Length;
      return true;
    }

    public bool Polygon(List<V2> points, NInterval range, double tol)
    {
      var dom = Domain;
      var r = range ?? dom;
      double t0 = Math.Max(dom.t0, Math.Min(r.t0, r.t1)), t1 = Math.Min(dom.t1, Math.Max(r.t0, r.t1));
      if (t1 < t0 || tol <= 0)
        return false;
      var rr = new NInterval(t0, t1);
      int n = Math.Max(1, Segments(rr, tol));
      points.Clear();
      for (int i = 0; i <= n; i++)
      {
        Eval(t0 + (t1 - t0) * i / n, out V2 q, out _);
        points.Add(q);
      }
      return true;
    }
  }
}
