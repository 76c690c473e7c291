// Stand-in for the maker's native geometry library (the elevation profile calculation): not the maker's code, written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// Turns the profile's intersection points into straight grades and roundings: a parabola of
  /// radius R has tangent lengths R |g2 - g1| / 2, a circle R tan(d/2) along its tangents.
  /// </summary>
  internal static class NVtbProfile
  {
    public static List<NVtbSegment> Calculate(IEnumerable<NVtbRecord> records)
    {
      var v = records.OrderBy(r => r.station).ToList();
      var result = new List<NVtbSegment>();
      if (v.Count < 2)
        return result;
      double prevS = v[0].station, prevH = v[0].height;
      for (int i = 1; i < v.Count; i++)
      {
        double g1 = (v[i].height - v[i - 1].height) / (v[i].station - v[i - 1].station);
        NVtbSegment curve = null;
        if (i < v.Count - 1 && v[i].radius != 0)
        {
          double g2 = (v[i + 1].height - v[i].height) / (v[i + 1].station - v[i].station);
          double R = Math.Abs(v[i].radius), l1, l2, weight = 1.0;
          switch (v[i].mode)
          {
            case 1:
              double a1 = Math.Atan(g1), a2 = Math.Atan(g2), d = Math.Abs(a2 - a1);
              double T = R * Math.Tan(d / 2);
              l1 = T * Math.Cos(a1); l2 = T * Math.Cos(a2); weight = Math.Cos(d / 2);
              break;
            case 2:
              l1 = v[i].l1; l2 = v[i].l2 > 0 ? v[i].l2 : v[i].l1;
              break;
            default:
              l1 = l2 = R * Math.Abs(g2 - g1) / 2;
              break;
          }
          if (l1 > 0 && l2 > 0 && Math.Abs(g2 - g1) > 1e-12)
          {
            curve = new NVtbSegment { weight = weight, radius = Math.Sign(g2 - g1) * R, length = l1 + l2 };
            curve.station[0] = v[i].station - l1; curve.height[0] = v[i].height - g1 * l1;
            curve.station[1] = v[i].station + l2; curve.height[1] = v[i].height + g2 * l2;
            curve.inclination[0] = g1; curve.inclination[1] = g2;
            curve.pi[0] = v[i].station; curve.pi[1] = v[i].height;
          }
        }
        double endS = curve?.station[0] ?? v[i].station, endH = curve?.height[0] ?? v[i].height;
        var straight = new NVtbSegment { length = endS - prevS };
        straight.station[0] = prevS; straight.height[0] = prevH;
        straight.station[1] = endS; straight.height[1] = endH;
        straight.inclination[0] = straight.inclination[1] = g1;
        result.Add(straight);
        if (curve != null)
        {
          result.Add(curve);
          prevS = curve.station[1]; prevH = curve.height[1];
        }
        else
        {
          prevS = v[i].station; prevH = v[i].height;
        }
      }
      return result;
    }

    /// <summary>Per rounding: the largest parabola radius whose tangents still fit between the neighbouring roundings.</summary>
    public static List<double> MaxRadii(IList<NVtbSegment> segs)
    {
      var r = new List<double>();
      for (int i = 0; i < segs.Count; i++)
      {
        if (!segs[i].IsCurved) continue;
        var c = segs[i];
        double l1 = c.pi[0] - c.station[0] + (i > 0 && !segs[i - 1].IsCurved ? segs[i - 1].length : 0);
        double l2 = c.station[1] - c.pi[0] + (i + 1 < segs.Count && !segs[i + 1].IsCurved ? segs[i + 1].length : 0);
        r.Add(2 * Math.Min(l1, l2) / Math.Abs(c.inclination[1] - c.inclination[0]));
      }
      return r;
    }

    public static List<V2> TangentialPoints(IEnumerable<NVtbRecord> records)
    {
      var r = new List<V2>();
      foreach (var s in Calculate(records).Where(s => s.IsCurved))
      {
        r.Add(new V2(s.station[0], s.height[0]));
        r.Add(new V2(s.station[1], s.height[1]));
      }
      return r;
    }

    public static double Height(IList<NVtbSegment> segs, double s)
    {
      if (segs.Count == 0) return 0;
      foreach (var seg in segs)
        if (s <= seg.station[1])
          return seg.Height(s);
      return segs[segs.Count - 1].Height(s);
    }

    public static double Grade(IList<NVtbSegment> segs, double s)
    {
      const double h = 1e-4;
      return (Height(segs, s + h) - Height(segs, s - h)) / (2 * h);
    }
  }
}
