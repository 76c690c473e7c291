// Stand-in for the maker's native geometry library (a native NURBS curve): not the maker's code, written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// Degree, control points with weights and a knot vector that leaves out the outermost knot at
  /// each end (count = control points + degree - 1); callers add those two back where needed.
  /// </summary>
  internal sealed class NNurbsCurve3d : NCurve3d
  {
    /// <summary>Interpolation flag: the given parameters (stations) are used instead of chord lengths.</summary>
    public const int UseParameters = 128;

    public int degree;
    public List<V3> cp = new List<V3>();
    public List<double> w = new List<double>();
    public double[] knots = new double[0];

    public override int Type => TypeNurbs;
    public override int Samples => Math.Max(1, (cp.Count - degree) * 8);

    public bool IsRational => w.Any(x => Math.Abs(x - 1.0) > 1e-14);

    public override NCurve3d Duplicate(bool deep)
    {
      var n = new NNurbsCurve3d { degree = degree, cp = cp.Select(p => p.Copy()).ToList(), w = w.ToList(), knots = (double[])knots.Clone() };
      CopyPropertiesTo(n);
      return n;
    }

    public void CopyFrom(NNurbsCurve3d o)
    {
      degree = o.degree; cp = o.cp.Select(p => p.Copy()).ToList(); w = o.w.ToList(); knots = (double[])o.knots.Clone();
    }

    double[] FullKnots()
    {
      var u = new double[knots.Length + 2];
      u[0] = knots[0];
      Array.Copy(knots, 0, u, 1, knots.Length);
      u[u.Length - 1] = knots[knots.Length - 1];
      return u;
    }

    public override NInterval Domain => knots.Length == 0 ? new NInterval() : new NInterval(knots[degree - 1], knots[cp.Count - 1]);

    /// <summary>Sets the curve from control points (stride 3, or 4 with the weight last) and optional knots.</summary>
    public bool Create(int deg, double[] cpt, int stride, int ncpt, double[] knot, int nk)
    {
      if (deg < 1 || cpt == null || stride < 3 || ncpt < deg + 1 || cpt.Length < stride * (ncpt - 1) + 3)
        return false;
      var pts = new List<V3>();
      var ws = new List<double>();
      for (int i = 0; i < ncpt; i++)
      {
        pts.Add(new V3(cpt[i * stride], cpt[i * stride + 1], cpt[i * stride + 2]));
        ws.Add(stride >= 4 ? cpt[i * stride + 3] : 1.0);
      }
      int need = ncpt + deg - 1;
      double[] k;
      if (knot != null)
      {
        if (nk != need || knot.Length < nk) return false;
        k = knot.Take(nk).ToArray();
        for (int i = 1; i < k.Length; i++) if (k[i] < k[i - 1]) return false;
      }
      else
      {
        // clamped, uniform over [0, ncpt - deg]
        k = new double[need];
        for (int i = 0; i < need; i++) k[i] = Math.Max(0, Math.Min(ncpt - deg, i - deg + 1));
      }
      degree = deg; cp = pts; w = ws; knots = k;
      return true;
    }

    /// <summary>
    /// Cubic C1 interpolation through the points: one Bezier span between neighbouring points,
    /// double inner knots. Tangents are the given directions (scaled to the parameter speed) or,
    /// without them, those of the parabola through each point and its neighbours.
    /// </summary>
    public bool Interpolate(int mode, IList<V3> pts, IList<V3> dirs, IList<double> sparams)
    {
      int n = pts?.Count ?? 0;
      if (n < 2) return false;
      var t = new double[n];
      if ((mode & UseParameters) != 0 && sparams != null && sparams.Count >= n)
      {
        for (int i = 0; i < n; i++) t[i] = sparams[i];
      }
      else
      {
        t[0] = sparams != null && sparams.Count > 0 && (mode & UseParameters) != 0 ? sparams[0] : 0.0;
        for (int i = 1; i < n; i++) t[i] = t[i - 1] + (pts[i] - pts[i - 1]).Length;
      }
      for (int i = 1; i < n; i++) if (!(t[i] > t[i - 1])) return false;
      var h = new double[n - 1];
      var delta = new V3[n - 1];
      for (int i = 0; i < n - 1; i++) { h[i] = t[i + 1] - t[i]; delta[i] = (pts[i + 1] - pts[i]) * (1.0 / h[i]); }
      var tan = new V3[n];
      if (n == 2) { tan[0] = delta[0]; tan[1] = delta[0]; }
      else
      {
        for (int i = 1; i < n - 1; i++)
          tan[i] = (delta[i - 1] * h[i] + delta[i] * h[i - 1]) * (1.0 / (h[i - 1] + h[i]));
        tan[0] = delta[0] * 2 - tan[1];
        tan[n - 1] = delta[n - 2] * 2 - tan[n - 2];
      }
      if (dirs != null && (dirs.Count == n || dirs.Count == 2))
      {
        for (int i = 0; i < n; i++)
        {
          V3 dir = dirs.Count == n ? dirs[i] : (i == 0 ? dirs[0] : i == n - 1 ? dirs[1] : null);
          if (dir == null || dir.Length == 0) continue;
          double speed = i == 0 ? delta[0].Length : i == n - 1 ? delta[n - 2].Length : 0.5 * (delta[i - 1].Length + delta[i].Length);
          tan[i] = dir.Unit() * speed;
        }
      }
      SetHermite(pts, tan, t);
      return true;
    }

    public void SetHermite(IList<V3> pts, IList<V3> tan, IList<double> t)
    {
      int n = pts.Count;
      var c = new List<V3> { pts[0].Copy() };
      var k = new List<double> { t[0], t[0], t[0] };
      for (int i = 0; i < n - 1; i++)
      {
        double hh = t[i + 1] - t[i];
        c.Add(pts[i] + tan[i] * (hh / 3));
        c.Add(pts[i + 1] - tan[i + 1] * (hh / 3));
        if (i < n - 2) { k.Add(t[i + 1]); k.Add(t[i + 1]); }
      }
      c.Add(pts[n - 1].Copy());
      k.Add(t[n - 1]); k.Add(t[n - 1]); k.Add(t[n - 1]);
      degree = 3; cp = c; w = c.Select(_ => 1.0).ToList(); knots = k.ToArray();
    }

    public bool ConvertFrom(NCurve3d cv)
    {
      switch (cv)
      {
        case null:
          return false;
        case NNurbsCurve3d nc:
          CopyFrom(nc);
          return true;
        case NLine3d l:
          var dom = l.Domain;
          degree = 1; cp = new List<V3> { l.a.Copy(), l.b.Copy() }; w = new List<double> { 1, 1 }; knots = new[] { dom.t0, dom.t1 };
          return true;
        default:
          var d = cv.Domain;
          if (!(d.Length > 0)) return false;
          int m = Math.Max(8, cv.Samples);
          var pts = new List<V3>(); var tan = new List<V3>(); var ts = new List<double>();
          for (int i = 0; i <= m; i++)
          {
            double s = d.t0 + d.Length * i / m;
            cv.Eval(s, out V3 p, out V3 dv);
            pts.Add(p); tan.Add(dv); ts.Add(s);
          }
          SetHermite(pts, tan, ts);
          return true;
      }
    }

    public override void Eval(double s, out V3 p, out V3 d)
    {
      var u = FullKnots();
      int n = cp.Count - 1, pdeg = degree;
      s = Math.Max(u[pdeg], Math.Min(u[n + 1], s));
      int span = pdeg;
      if (s >= u[n + 1]) span = n;
      else while (span < n && s >= u[span + 1]) span++;
      // basis functions and first derivatives (Piegl/Tiller A2.3, k = 1)
      var ndu = new double[pdeg + 1, pdeg + 1];
      var left = new double[pdeg + 1];
      var right = new double[pdeg + 1];
      ndu[0, 0] = 1.0;
      for (int j = 1; j <= pdeg; j++)
      {
        left[j] = s - u[span + 1 - j];
        right[j] = u[span + j] - s;
        double saved = 0.0;
        for (int r = 0; r < j; r++)
        {
          ndu[j, r] = right[r + 1] + left[j - r];
          double temp = ndu[j, r] == 0 ? 0 : ndu[r, j - 1] / ndu[j, r];
          ndu[r, j] = saved + right[r + 1] * temp;
          saved = left[j - r] * temp;
        }
        ndu[j, j] = saved;
      }
      var N = new double[pdeg + 1];
      var dN = new double[pdeg + 1];
      for (int r = 0; r <= pdeg; r++)
      {
        N[r] = ndu[r, pdeg];
        double der = 0;
        if (r >= 1 && ndu[pdeg, r - 1] != 0) der += ndu[r - 1, pdeg - 1] / ndu[pdeg, r - 1];
        if (r <= pdeg - 1 && ndu[pdeg, r] != 0) der -= ndu[r, pdeg - 1] / ndu[pdeg, r];
        dN[r] = pdeg * der;
      }
      var A = new V3(); var dA = new V3(); double W = 0, dW = 0;
      for (int r = 0; r <= pdeg; r++)
      {
        int i = span - pdeg + r;
        A = A + cp[i] * (N[r] * w[i]);
        dA = dA + cp[i] * (dN[r] * w[i]);
        W += N[r] * w[i];
        dW += dN[r] * w[i];
      }
      p = A * (1.0 / W);
      d = (dA - p * dW) * (1.0 / W);
    }

    public override void Transform(NXform t) { cp = cp.Select(t.OfPoint).ToList(); }

    public override bool Reverse()
    {
      cp.Reverse(); w.Reverse();
      double a = knots[0], b = knots[knots.Length - 1];
      knots = knots.Select(k => a + b - k).Reverse().ToArray();
      return true;
    }

    /// <summary>Control points flat, 3 values each, or 4 with the weight when the curve is rational.</summary>
    public double[] FlatControlPoints(out int stride)
    {
      stride = IsRational ? 4 : 3;
      var r = new double[cp.Count * stride];
      for (int i = 0; i < cp.Count; i++)
      {
        r[i * stride] = cp[i].x; r[i * stride + 1] = cp[i].y; r[i * stride + 2] = cp[i].z;
        if (stride == 4) r[i * stride + 3] = w[i];
      }
      return r;
    }
  }
}
