// Stand-in for the maker's native geometry library (a calculated segment of the elevation profile): not the maker's code, written from the callers.
using System;
using System.Collections.Generic;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// A straight grade or a rounding of the profile. station, height and inclination hold the
  /// values at the start [0] and the end [1]; a rounding is a quadratic Bezier through its
  /// tangent points and the intersection point (weight below 1 for a circle).
  /// </summary>
  internal sealed class NVtbSegment
  {
    public double[] station = new double[2], height = new double[2], inclination = new double[2];
    public double length, radius;
    public double[] pi = new double[2];
    public double weight = 1.0;

    public bool IsCurved => radius != 0;

    V2 Bezier(double u)
    {
      var p0 = new V2(station[0], height[0]); var p1 = new V2(pi[0], pi[1]); var p2 = new V2(station[1], height[1]);
      double b0 = (1 - u) * (1 - u), b1 = 2 * u * (1 - u) * weight, b2 = u * u;
      double W = b0 + b1 + b2;
      return new V2((b0 * p0.x + b1 * p1.x + b2 * p2.x) / W, (b0 * p0.y + b1 * p1.y + b2 * p2.y) / W);
    }

    public double Height(double s)
    {
      if (!IsCurved || station[1] <= station[0])
        return height[0] + inclination[0] * (s - station[0]);
      double lo = 0, hi = 1;
      for (int i = 0; i < 60; i++)
      {
        double mid = 0.5 * (lo + hi);
        if (Bezier(mid).x < s) lo = mid; else hi = mid;
      }
      return Bezier(0.5 * (lo + hi)).y;
    }

    public List<V2> Polygon(int npts)
    {
      npts = Math.Max(2, npts);
      var r = new List<V2>();
      for (int i = 0; i < npts; i++)
      {
        double s = station[0] + (station[1] - station[0]) * i / (npts - 1);
        r.Add(new V2(s, Height(s)));
      }
      return r;
    }
  }
}
