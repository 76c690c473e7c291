// Stand-in for the maker's native geometry library (a native segmental Bezier function): not the maker's code, written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// A function made of cubic pieces between x0 &lt; x1 &lt; ...: y(t) = a + b t + c t^2 + d t^3.
  /// From support points each piece is the cubic Hermite (Bezier) piece with the slopes the points
  /// give on that side (a polygon corner gives the chord's slope, so two corners give a straight
  /// piece; a smooth point the slope of the parabola through it and its neighbours). Outside the
  /// range the end pieces are continued along their end slope.
  /// </summary>
  internal sealed class NBezierFunction : NScalarFunction
  {
    readonly List<double> _x = new List<double>();
    readonly List<double[]> _c = new List<double[]>();

    public override NInterval XRange => _x.Count == 0 ? new NInterval() : new NInterval(_x[0], _x[_x.Count - 1]);

    public static NBezierFunction FromSupportPoints(IList<NSupportingPoint> pts, string name)
    {
      var p = pts.OrderBy(q => q.x_value).ToList();
      if (p.Count < 2) return null;
      for (int i = 1; i < p.Count; i++) if (!(p[i].x_value > p[i - 1].x_value)) return null;
      Func<int, double> chord = i => (p[i + 1].y_value - p[i].y_value) / (p[i + 1].x_value - p[i].x_value);
      var f = new NBezierFunction { name = name ?? "" };
      for (int i = 0; i < p.Count - 1; i++)
      {
        double h = p[i + 1].x_value - p[i].x_value;
        double m0 = Slope(p, i, after: true, chord), m1 = Slope(p, i + 1, after: false, chord);
        double y0 = p[i].y_value, y1 = p[i + 1].y_value;
        // Hermite form as a power series in t = x - x_i
        double c2 = (3 * (y1 - y0) / h - 2 * m0 - m1) / h;
        double c3 = (m0 + m1 - 2 * (y1 - y0) / h) / (h * h);
        f._x.Add(p[i].x_value);
        f._c.Add(new[] { y0, m0, c2, c3 });
      }
      f._x.Add(p[p.Count - 1].x_value);
      return f;
    }

    static double Slope(List<NSupportingPoint> p, int i, bool after, Func<int, double> chord)
    {
      double own = after ? (i < p.Count - 1 ? chord(i) : chord(i - 1)) : (i > 0 ? chord(i - 1) : chord(i));
      switch (p[i].type)
      {
        case 1: return after ? own : p[i].dy_value;
        case 2: return after ? p[i].dy_value : own;
        case 3: return p[i].dy_value;
        case 4:
          if (i == 0 || i == p.Count - 1) return own;
          double h0 = p[i].x_value - p[i - 1].x_value, h1 = p[i + 1].x_value - p[i].x_value;
          return (chord(i - 1) * h1 + chord(i) * h0) / (h0 + h1);
        default: return own;
      }
    }

    public static NBezierFunction FromSplineSegments(IList<NSplineSegment> segs, string name)
    {
      var s = segs.OrderBy(q => q.x_value).ToList();
      if (s.Count == 0) return null;
      var f = new NBezierFunction { name = name ?? "" };
      for (int i = 0; i < s.Count - 1; i++)
      {
        f._x.Add(s[i].x_value);
        f._c.Add(new[] { s[i].y_value, s[i].dy_value, s[i].ddy_value / 2, s[i].dddy_value / 6 });
      }
      f._x.Add(s[s.Count - 1].x_value);
      if (s.Count == 1)
        f._c.Add(new[] { s[0].y_value, s[0].dy_value, s[0].ddy_value / 2, s[0].dddy_value / 6 });
      return f;
    }

    static double Poly(double[] c, double t) => c[0] + t * (c[1] + t * (c[2] + t * c[3]));
    static double DPoly(double[] c, double t) => c[1] + t * (2 * c[2] + t * 3 * c[3]);

    public override double Eval(double x)
    {
      int n = _c.Count;
      if (x < _x[0]) return _c[0][0] + _c[0][1] * (x - _x[0]);
      if (x > _x[n]) { double te = _x[n] - _x[n - 1]; return Poly(_c[n - 1], te) + DPoly(_c[n - 1], te) * (x - _x[n]); }
      int i = 0;
      while (i < n - 1 && x >= _x[i + 1]) i++;
      return Poly(_c[i], x - _x[i]);
    }

    public override List<V2> Polygon(int ns)
    {
      ns = Math.Max(2, ns);
      var r = new List<V2>();
      for (int i = 0; i < _c.Count; i++)
      {
        double a = _x[i], b = _x[Math.Min(i + 1, _x.Count - 1)];
        for (int k = (i == 0 ? 0 : 1); k < ns; k++)
        {
          double x = a + (b - a) * k / (ns - 1);
          r.Add(new V2(x, Eval(x)));
        }
      }
      return r;
    }
  }
}
