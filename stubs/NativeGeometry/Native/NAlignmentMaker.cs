// Stand-in for the maker's native geometry library (the alignment curve builder): not the maker's code, written from the callers.
using System;
using System.Collections.Generic;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// Collects plan elements from a start point, direction and station, one after the other, and
  /// elevation points; create() builds the alignment curve from them.
  /// </summary>
  internal sealed class NAlignmentMaker
  {
    public List<NQuavotraRecord> quavotra = new List<NQuavotraRecord>();
    public List<NVtbRecord> vtb = new List<NVtbRecord>();
    public V3 origin = new V3();
    public V3 direction = new V3(1, 0, 0);
    public double station;

    public void Add(int kind, double length, double r1, double r2)
    {
      double x = origin.x, y = origin.y, th = Math.Atan2(direction.y, direction.x), s = station;
      foreach (var r in quavotra)
      {
        NAlignmentCurve3d.Walk(r, x, y, th, r.Length, out x, out y, out th);
        s += r.Length;
      }
      quavotra.Add(new NQuavotraRecord
      {
        id1 = kind, id2 = quavotra.Count + 1, station = s, length = new[] { length }, radius = new[] { r1, r2 },
        xyz = new[] { x, y, origin.z }, dir = new[] { Math.Cos(th), Math.Sin(th), 0.0 }
      });
    }

    public NAlignmentCurve3d Create(int gravity)
    {
      var c = new NAlignmentCurve3d { plan = new List<NQuavotraRecord>(quavotra), vtb = new List<NVtbRecord>(vtb), gravity = gravity };
      return c.Build() == 0 ? c : null;
    }
  }
}
