// Stand-in for the maker's native geometry library (a native alignment curve: plan layout plus elevation profile): not the maker's code, written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// The plan is a chain of elements whose curvature runs from 1/R1 to 1/R2 over the element
  /// (constant for lines and arcs; linear for a clothoid; Bloss, sine and cosine transitions
  /// follow their own laws); heading and position are integrated from the first element's start.
  /// The height comes from the elevation profile, if there is one. The parameter is the station.
  /// Gravity direction g (+-1, +-2, +-3 for X, Y, Z; 0 = -Z): heights run against it.
  /// </summary>
  internal sealed class NAlignmentCurve3d : NCurve3d
  {
    public List<NQuavotraRecord> plan = new List<NQuavotraRecord>();
    public List<NVtbRecord> vtb = new List<NVtbRecord>();
    public List<NVtbSegment> profile = new List<NVtbSegment>();
    public int gravity, iachs;
    public NXform placement = new NXform();
    readonly List<double[]> _starts = new List<double[]>();   // x, y, heading per element

    public override int Type => TypeAlignment;
    public override int Samples => Math.Max(1, plan.Sum(r => Math.Max(1, (int)Math.Ceiling(r.Length)))) + Math.Max(0, profile.Count * 8);

    public override NCurve3d Duplicate(bool deep)
    {
      var a = new NAlignmentCurve3d { plan = plan.ToList(), vtb = vtb.ToList(), gravity = gravity, iachs = iachs, placement = placement.Copy() };
      CopyPropertiesTo(a);
      a.Build();
      return a;
    }

    public static double Curvature(int kind, double u, double k1, double k2)
    {
      switch (kind)
      {
        case NQuavotraRecord.Line: return 0;
        case NQuavotraRecord.Arc: return k1;
        case NQuavotraRecord.Clothoid: return k1 + (k2 - k1) * u;
        case NQuavotraRecord.Bloss: return k1 + (k2 - k1) * u * u * (3 - 2 * u);
        case NQuavotraRecord.Sinus: return k1 + (k2 - k1) * (u - Math.Sin(2 * Math.PI * u) / (2 * Math.PI));
        case NQuavotraRecord.Cosinus: return k1 + (k2 - k1) * (1 - Math.Cos(Math.PI * u)) / 2;
        default: throw new ArgumentException("unknown element kind " + kind);
      }
    }

    static double K(double r) => r == 0 ? 0 : 1 / r;

    /// <summary>Heading change from the element start to t (Simpson's rule on the curvature).</summary>
    static double Turn(NQuavotraRecord r, double t)
    {
      int n = 16;
      double h = t / n, sum = 0, L = r.Length;
      for (int i = 0; i <= n; i++)
      {
        double k = Curvature(r.id1, L > 0 ? i * h / L : 0, K(r.R1), K(r.R2));
        sum += (i == 0 || i == n ? 1 : (i % 2 == 1 ? 4 : 2)) * k;
      }
      return sum * h / 3;
    }

    /// <summary>Position and heading at distance t into the element, from its start pose.</summary>
    public static void Walk(NQuavotraRecord r, double x0, double y0, double th0, double t, out double x, out double y, out double th)
    {
      int n = Math.Max(8, (int)Math.Ceiling(Math.Abs(t) / 0.25)) * 2;
      double h = t / n, sx = 0, sy = 0;
      for (int i = 0; i <= n; i++)
      {
        double a = th0 + Turn(r, i * h);
        double c = (i == 0 || i == n ? 1 : (i % 2 == 1 ? 4 : 2));
        sx += c * Math.Cos(a); sy += c * Math.Sin(a);
      }
      x = x0 + sx * h / 3; y = y0 + sy * h / 3; th = th0 + Turn(r, t);
    }

    /// <summary>Checks the records and integrates the element start poses; the error flags of AlignmentCurve3d.ErrorCode.</summary>
    public int Build()
    {
      int err = 0;
      _starts.Clear();
      if (plan.Count == 0) return 128;
      if (plan.Count > 100000) err |= 8;
      foreach (var r in plan)
      {
        if (!(r.Length > 0)) err |= 1;
        if (r.id1 < 0 || r.id1 > 5) err |= 16;
        if (r.id1 >= NQuavotraRecord.Clothoid && r.R1 == r.R2) err |= 2;
        if (r.id1 == NQuavotraRecord.Arc && r.R1 == 0) err |= 32;
      }
      if (err != 0) return err;
      var f = plan[0];
      var d = new V2(f.dir[0], f.dir[1]);
      if (d.Length == 0) return 4;
      double x = f.xyz[0], y = f.xyz[1], th = Math.Atan2(d.y, d.x);
      foreach (var r in plan)
      {
        _starts.Add(new[] { x, y, th });
        Walk(r, x, y, th, r.Length, out x, out y, out th);
      }
      profile = NVtbProfile.Calculate(vtb);
      return 0;
    }

    public override NInterval Domain => plan.Count == 0 ? new NInterval() : new NInterval(plan[0].station, plan[0].station + plan.Sum(r => r.Length));

    (int h, int u, int v, double sign) Axes()
    {
      int k = gravity == 0 ? 2 : Math.Abs(gravity) - 1;
      return (k, (k + 1) % 3, (k + 2) % 3, gravity > 0 ? -1.0 : 1.0);
    }

    public override void Eval(double s, out V3 p, out V3 d)
    {
      var dom = Domain;
      s = Math.Max(dom.t0, Math.Min(dom.t1, s));
      double start = dom.t0;
      int i = 0;
      while (i < plan.Count - 1 && s > start + plan[i].Length) { start += plan[i].Length; i++; }
      Walk(plan[i], _starts[i][0], _starts[i][1], _starts[i][2], s - start, out double x, out double y, out double th);
      double z = profile.Count > 0 ? NVtbProfile.Height(profile, s) : plan[0].xyz[2];
      double g = profile.Count > 0 ? NVtbProfile.Grade(profile, s) : 0;
      var ax = Axes();
      var pc = new double[3]; var dc = new double[3];
      pc[ax.u] = x; pc[ax.v] = y; pc[ax.h] = ax.sign * z;
      dc[ax.u] = Math.Cos(th); dc[ax.v] = Math.Sin(th); dc[ax.h] = ax.sign * g;
      p = placement.OfPoint(new V3(pc[0], pc[1], pc[2]));
      d = placement.OfVector(new V3(dc[0], dc[1], dc[2]));
    }

    public override void Transform(NXform t) { placement.PreMultiply(t); }

    public override bool Reverse() => false;
  }
}
