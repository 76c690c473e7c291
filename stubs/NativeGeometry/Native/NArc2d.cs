// Stand-in for the maker's native geometry library (a native 2D circular arc): not the maker's code, written from the callers.
using System;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// Centre, radius, start angle and signed sweep: a positive sweep runs counterclockwise.
  /// </summary>
  internal sealed class NArc2d : NCurve2d
  {
    public V2 center = new V2();
    public double radius, a0, sweep;

    public NArc2d() { }

    public NArc2d Copy() => new NArc2d { center = center.Copy(), radius = radius, a0 = a0, sweep = sweep };

    /// <summary>Counterclockwise from start to end about the centre; the end is taken on the start's circle.</summary>
    public static NArc2d ByCenter(V2 c, V2 ps, V2 pe)
    {
      var r = (ps - c).Length;
      if (r <= 0) throw new ArgumentException("arc start coincides with its centre");
      double a0 = Math.Atan2(ps.y - c.y, ps.x - c.x);
      double a1 = Math.Atan2(pe.y - c.y, pe.x - c.x);
      double sw = a1 - a0;
      while (sw <= 1e-12) sw += 2 * Math.PI;
      return new NArc2d { center = c.Copy(), radius = r, a0 = a0, sweep = sw };
    }

    /// <summary>From the start along a start direction, turning left for a positive angle.</summary>
    public static NArc2d ByStartDirection(V2 ps, V2 dir, double r, double angle)
    {
      var u = dir.Unit();
      if (u.Length == 0 || r <= 0) throw new ArgumentException("arc needs a direction and a positive radius");
      var side = angle >= 0 ? u.Left() : u.Left() * -1;
      var c = ps + side * r;
      double a0 = Math.Atan2(ps.y - c.y, ps.x - c.x);
      return new NArc2d { center = c, radius = r, a0 = a0, sweep = angle };
    }

    /// <summary>
    /// Through start and end with the given radius: the shorter arc, counterclockwise for a
    /// positive radius and clockwise for a negative one.
    /// </summary>
    public static NArc2d ByStartEndRadius(V2 ps, V2 pe, double radius)
    {
      double r = Math.Abs(radius);
      var chord = pe - ps;
      double c = chord.Length;
      if (c <= 0 || r < c / 2 - 1e-12) throw new ArgumentException("radius too small for the chord");
      double h = Math.Sqrt(Math.Max(0, r * r - c * c / 4));
      var mid = ps + chord * 0.5;
      var left = chord.Unit().Left();
      var ctr = radius > 0 ? mid + left * h : mid - left * h;
      double half = Math.Asin(Math.Min(1, c / 2 / r));
      double a0 = Math.Atan2(ps.y - ctr.y, ps.x - ctr.x);
      return new NArc2d { center = ctr, radius = r, a0 = a0, sweep = radius > 0 ? 2 * half : -2 * half };
    }

    public override int Type => 1;
    public override NCurve2d Duplicate() => Copy();
    public override double Length => radius * Math.Abs(sweep);
    public override NInterval Domain => new NInterval(0, Length);
    public double EndAngle => a0 + sweep;

    public override void Eval(double s, out V2 p, out V2 d)
    {
      double sg = sweep >= 0 ? 1 : -1;
      double a = a0 + sg * s / radius;
      p = new V2(center.x + radius * Math.Cos(a), center.y + radius * Math.Sin(a));
      d = new V2(-Math.Sin(a), Math.Cos(a)) * sg;
    }

    public override void Transform(NXform t)
    {
      Eval(0, out V2 ps, out _);
      var c = t.OfPoint(center);
      var s = t.OfPoint(ps);
      radius = (s - c).Length;
      a0 = Math.Atan2(s.y - c.y, s.x - c.x);
      if (t.Det3 < 0) sweep = -sweep;
      center = c;
    }

    protected override int Segments(NInterval range, double tol)
    {
      double phi = range.Length / radius;
      double step = 2 * Math.Acos(Math.Max(-1, 1 - tol / radius));
      return Math.Max(1, (int)Math.Ceiling(phi / Math.Max(step, 1e-6)));
    }

    public override bool Nearest(V2 p, out double s, out double dist)
    {
      double a = Math.Atan2(p.y - center.y, p.x - center.x);
      double sg = sweep >= 0 ? 1 : -1;
      double rel = (a - a0) * sg;
      rel = rel - 2 * Math.PI * Math.Floor(rel / (2 * Math.PI));
      double sw = Math.Abs(sweep);
      if (rel > sw)
      {
        // outside the arc: the nearer end point
        Eval(0, out V2 q0, out _);
        Eval(Length, out V2 q1, out _);
        double d0 = (q0 - p).Length, d1 = (q1 - p).Length;
        s = d0 <= d1 ? 0 : Length; dist = Math.Min(d0, d1);
        return true;
      }
      s = rel * radius;
      dist = Math.Abs((p - center).Length - radius);
      return true;
    }
  }
}
