using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using boost;

namespace BrareRio.Utils
{
  public static class GraphHelper
  {
    /// <summary>
    /// Looks up a vertex by tolerance, so a point almost equal to a stored key reuses that vertex
    /// and is not added twice.
    /// </summary>
    private static unsafe ulong addCurveVertexToGraph(NativeGraph* g, XYZ pt, Dictionary<XYZ, ulong> point2VertexMap)
    {
      foreach (KeyValuePair<XYZ, ulong> entry in point2VertexMap)
        if (entry.Key.IsAlmostEqualTo(pt))
          return entry.Value;

      ulong v = Module1.AddVertex((NativeVertexRecord*)g);
      point2VertexMap[pt] = v;
      return v;
    }

    /// <summary>
    /// The elementary cycles of a set of planar curves: the curves are split where they meet, the
    /// pieces become the edges of a graph (dangling pieces are dropped) and each bounded face of the
    /// graph is one cycle, given as its pieces in order: the curve and the parameters the piece runs
    /// from and to.
    /// </summary>
    public static unsafe IList<List<KeyValuePair<Curve, KeyValuePair<double, double>>>> findElementaryCycles(IList<Curve> curves)
    {
      var cycles = new List<List<KeyValuePair<Curve, KeyValuePair<double, double>>>>();

      // split points of each curve: its ends and where it meets the others
      var splits = curves.Select(c => new List<KeyValuePair<double, XYZ>> {
        new KeyValuePair<double, XYZ>(c.GetEndParameter(0), c.GetEndPoint(0)),
        new KeyValuePair<double, XYZ>(c.GetEndParameter(1), c.GetEndPoint(1)) }).ToList();
      for (int i = 0; i < curves.Count; i++)
        for (int j = i + 1; j < curves.Count; j++)
        {
          if (curves[i].Intersect(curves[j], out IntersectionResultArray results) != SetComparisonResult.Overlap || results == null)
            continue;
          foreach (IntersectionResult r in results)
          {
            splits[i].Add(new KeyValuePair<double, XYZ>(r.UVPoint.U, r.XYZPoint));
            splits[j].Add(new KeyValuePair<double, XYZ>(r.UVPoint.V, r.XYZPoint));
          }
        }

      NativeGraph graph = new NativeGraph();
      NativeGraph* g = &graph;
      try
      {
        var point2VertexMap = new Dictionary<XYZ, ulong>();
        var vertexPoints = new Dictionary<ulong, XYZ>();
        var edges = new List<(Curve curve, double p0, double p1, ulong v0, ulong v1, XYZ mid)>();
        for (int i = 0; i < curves.Count; i++)
        {
          var pts = new List<KeyValuePair<double, XYZ>>();
          foreach (var sp in splits[i].OrderBy(sp => sp.Key))
            if (pts.Count == 0 || !pts[pts.Count - 1].Value.IsAlmostEqualTo(sp.Value, 1e-6))
              pts.Add(sp);
          for (int k = 0; k + 1 < pts.Count; k++)
          {
            ulong v0 = addCurveVertexToGraph(g, pts[k].Value, point2VertexMap);
            ulong v1 = addCurveVertexToGraph(g, pts[k + 1].Value, point2VertexMap);
            vertexPoints[v0] = pts[k].Value;
            vertexPoints[v1] = pts[k + 1].Value;
            XYZ mid = curves[i].Evaluate((pts[k].Key + pts[k + 1].Key) / 2, false);
            // a piece lying on another one (a cut along the boundary) counts once
            if (v0 == v1 || edges.Any(e => ((e.v0 == v0 && e.v1 == v1) || (e.v0 == v1 && e.v1 == v0)) && e.mid.IsAlmostEqualTo(mid, 1e-6)))
              continue;
            edges.Add((curves[i], pts[k].Key, pts[k + 1].Key, v0, v1, mid));
          }
        }

        // drop dangling pieces until every vertex joins two or more
        bool pruned = true;
        while (pruned)
        {
          var degree = new Dictionary<ulong, int>();
          foreach (var e in edges)
          {
            degree[e.v0] = (degree.TryGetValue(e.v0, out int d0) ? d0 : 0) + 1;
            degree[e.v1] = (degree.TryGetValue(e.v1, out int d1) ? d1 : 0) + 1;
          }
          pruned = edges.RemoveAll(e => degree[e.v0] < 2 || degree[e.v1] < 2) > 0;
        }
        if (edges.Count == 0)
          return cycles;

        // the plane of the curves
        XYZ normal = null;
        double best = 1e-9;
        var dirs = edges.Select(e => vertexPoints[e.v1] - vertexPoints[e.v0]).Concat(edges.Select(e => e.mid - vertexPoints[e.v0])).ToList();
        for (int a = 0; a < dirs.Count; a++)
          for (int b = a + 1; b < dirs.Count; b++)
          {
            XYZ n = dirs[a].CrossProduct(dirs[b]);
            if (n.GetLength() > best)
            {
              best = n.GetLength();
              normal = n.Normalize();
            }
          }
        if (normal == null)
          return cycles;
        XYZ ux = dirs.First(d => d.CrossProduct(normal).GetLength() > 1e-9).Normalize();
        ux = (ux - normal * ux.DotProduct(normal)).Normalize();
        XYZ uy = normal.CrossProduct(ux);

        // half edges: 2k runs along edge k, 2k+1 against it; points along each for angles and areas
        int nh = edges.Count * 2;
        var from = new ulong[nh];
        var to = new ulong[nh];
        var samples = new List<XYZ>[nh];
        for (int k = 0; k < edges.Count; k++)
        {
          var e = edges[k];
          var pts = new List<XYZ>();
          for (int s = 0; s <= 8; s++)
            pts.Add(s == 0 ? vertexPoints[e.v0] : s == 8 ? vertexPoints[e.v1] : e.curve.Evaluate(e.p0 + (e.p1 - e.p0) * s / 8.0, false));
          from[2 * k] = e.v0; to[2 * k] = e.v1; samples[2 * k] = pts;
          from[2 * k + 1] = e.v1; to[2 * k + 1] = e.v0; samples[2 * k + 1] = Enumerable.Reverse(pts).ToList();
        }
        System.Func<int, double> angle = h => {
          XYZ d = samples[h][1] - samples[h][0];
          return System.Math.Atan2(d.DotProduct(uy), d.DotProduct(ux));
        };
        var outgoing = new Dictionary<ulong, List<int>>();
        for (int h = 0; h < nh; h++)
        {
          if (!outgoing.TryGetValue(from[h], out List<int> list))
            outgoing[from[h]] = list = new List<int>();
          list.Add(h);
        }
        foreach (var list in outgoing.Values)
          list.Sort((a, b) => angle(a).CompareTo(angle(b)));

        // trace each face with the face on the left: after arriving at a vertex, turn to the
        // next half edge clockwise from the one going back
        var used = new bool[nh];
        for (int start = 0; start < nh; start++)
        {
          if (used[start])
            continue;
          var face = new List<int>();
          int h = start;
          while (!used[h])
          {
            used[h] = true;
            face.Add(h);
            List<int> around = outgoing[to[h]];
            int back = around.IndexOf(h ^ 1);
            h = around[(back - 1 + around.Count) % around.Count];
          }

          double area = 0.0;
          foreach (int f in face)
            for (int s = 0; s + 1 < samples[f].Count; s++)
            {
              XYZ p = samples[f][s], q = samples[f][s + 1];
              area += p.DotProduct(ux) * q.DotProduct(uy) - q.DotProduct(ux) * p.DotProduct(uy);
            }
          // the unbounded face runs clockwise
          if (area <= 1e-9)
            continue;

          cycles.Add(face.Select(f => {
            var e = edges[f / 2];
            return new KeyValuePair<Curve, KeyValuePair<double, double>>(e.curve,
              f % 2 == 0 ? new KeyValuePair<double, double>(e.p0, e.p1) : new KeyValuePair<double, double>(e.p1, e.p0));
          }).ToList());
        }
      }
      finally
      {
        NativeGraph.Destruct(g);
      }
      return cycles;
    }
  }
}
