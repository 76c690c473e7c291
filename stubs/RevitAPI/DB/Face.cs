// Stand-in for the Revit API (Autodesk.Revit.DB.Face): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A face keeps the triangulation its maker computed.</summary>
    public abstract class Face : GeometryObject
    {
        protected Mesh _mesh;

        public Mesh Triangulate() => _mesh;

        /// <summary>The area of the face's triangulation (0 without one).</summary>
        public double Area
        {
            get
            {
                double area = 0;
                for (int i = 0; _mesh != null && i < _mesh.NumTriangles; i++)
                {
                    MeshTriangle t = _mesh.get_Triangle(i);
                    area += 0.5 * (t.get_Vertex(1) - t.get_Vertex(0)).CrossProduct(t.get_Vertex(2) - t.get_Vertex(0)).GetLength();
                }
                return area;
            }
        }

        /// <summary>The stand-in keeps one triangulation, whatever the level of detail (0..1).</summary>
        public Mesh Triangulate(double levelOfDetail) => _mesh;

        // Parameters, projection and boundary: faces with a parametrization override pointAtUV/uvOf.

        /// <summary>The point of the face at the parameters.</summary>
        protected virtual XYZ pointAtUV(UV uv) => throw new Autodesk.Revit.Exceptions.InvalidOperationException("The face has no parametrization in the stand-in.");

        /// <summary>The parameters of a point on the face.</summary>
        protected virtual UV uvOf(XYZ point) => throw new Autodesk.Revit.Exceptions.InvalidOperationException("The face has no parametrization in the stand-in.");

        public XYZ Evaluate(UV uv) => pointAtUV(uv);

        /// <summary>The nearest point of the face's triangulation, with its parameters and distance.</summary>
        public IntersectionResult Project(XYZ point)
        {
            if (_mesh == null || _mesh.NumTriangles == 0)
                return null;
            XYZ best = null;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < _mesh.NumTriangles; i++)
            {
                MeshTriangle t = _mesh.get_Triangle(i);
                XYZ q = closestOnTriangle(point, t.get_Vertex(0), t.get_Vertex(1), t.get_Vertex(2));
                double d = q.DistanceTo(point);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = q;
                }
            }
            UV uv;
            try { uv = uvOf(best); } catch (Autodesk.Revit.Exceptions.InvalidOperationException) { uv = null; }
            return new IntersectionResult { XYZPoint = best, UVPoint = uv, Distance = bestDistance };
        }

        /// <summary>True if the point at the parameters lies on the face (within 1e-6 ft).</summary>
        public bool IsInside(UV uv)
        {
            IntersectionResult r = Project(pointAtUV(uv));
            return r != null && r.Distance < 1.0e-6;
        }

        public BoundingBoxUV GetBoundingBox()
        {
            if (_mesh == null || _mesh.Vertices.Count == 0)
                return new BoundingBoxUV();
            List<UV> uvs = _mesh.Vertices.Select(uvOf).ToList();
            return new BoundingBoxUV(uvs.Min(p => p.U), uvs.Min(p => p.V), uvs.Max(p => p.U), uvs.Max(p => p.V));
        }

        /// <summary>The unit normal at the parameters: the normal of the nearest triangle.</summary>
        public virtual XYZ ComputeNormal(UV point)
        {
            XYZ p = pointAtUV(point);
            IList<XYZ> normals = _mesh.GetNormals();
            int best = 0;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < _mesh.NumTriangles; i++)
            {
                MeshTriangle t = _mesh.get_Triangle(i);
                double d = closestOnTriangle(p, t.get_Vertex(0), t.get_Vertex(1), t.get_Vertex(2)).DistanceTo(p);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = i;
                }
            }
            return normals[best];
        }

        /// <summary>The edge loops of the face as curve loops, each edge following the face.</summary>
        public IList<CurveLoop> GetEdgesAsCurveLoops()
        {
            var loops = new List<CurveLoop>();
            foreach (EdgeArray edges in EdgeLoops)
                loops.Add(CurveLoop.Create(edges.Cast<Edge>().Select(e => e.AsCurveFollowingFace(this)).ToList()));
            return loops;
        }

        /// <summary>The boundary of the triangulation (sides used by one triangle only), chained into loops of line edges.</summary>
        public EdgeArrayArray EdgeLoops
        {
            get
            {
                var loops = new EdgeArrayArray();
                if (_mesh == null)
                    return loops;
                var count = new Dictionary<(int, int), int>();
                var directed = new List<(int, int)>();
                for (int i = 0; i < _mesh.NumTriangles; i++)
                {
                    MeshTriangle t = _mesh.get_Triangle(i);
                    for (int k = 0; k < 3; k++)
                    {
                        int a = t.get_Index(k), b = t.get_Index((k + 1) % 3);
                        var key = (Math.Min(a, b), Math.Max(a, b));
                        count[key] = count.TryGetValue(key, out int c) ? c + 1 : 1;
                        directed.Add((a, b));
                    }
                }
                var next = new Dictionary<int, int>();
                foreach (var (a, b) in directed)
                    if (count[(Math.Min(a, b), Math.Max(a, b))] == 1 && !next.ContainsKey(a))
                        next[a] = b;
                while (next.Count > 0)
                {
                    var loop = new EdgeArray();
                    int start = next.Keys.First(), cur = start;
                    do
                    {
                        int to = next[cur];
                        next.Remove(cur);
                        XYZ p0 = _mesh.Vertices[cur], p1 = _mesh.Vertices[to];
                        if (p0.DistanceTo(p1) > 1.0e-9)
                            loop.Append(makeEdge(Line.CreateBound(p0, p1)));
                        cur = to;
                    } while (cur != start && next.ContainsKey(cur));
                    loops.Append(loop);
                }
                return loops;
            }
        }

        /// <summary>An edge of the face; a face with a reference to its element gives its edges references to the element's edges.</summary>
        private Edge makeEdge(Curve curve)
        {
            var edge = new Edge(curve, this);
            edge.Reference = Reference == null ? null : new Reference(Reference.Element) { GeometryObject = edge, ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_LINEAR };
            return edge;
        }

        private static XYZ closestOnTriangle(XYZ p, XYZ a, XYZ b, XYZ c)
        {
            XYZ ab = b - a, ac = c - a, ap = p - a;
            double d1 = ab.DotProduct(ap), d2 = ac.DotProduct(ap);
            if (d1 <= 0 && d2 <= 0) return a;
            XYZ bp = p - b;
            double d3 = ab.DotProduct(bp), d4 = ac.DotProduct(bp);
            if (d3 >= 0 && d4 <= d3) return b;
            double vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            XYZ cp = p - c;
            double d5 = ab.DotProduct(cp), d6 = ac.DotProduct(cp);
            if (d6 >= 0 && d5 <= d6) return c;
            double vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            double va = d3 * d6 - d5 * d4;
            if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            double denom = 1.0 / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        /// <summary>
        /// The curve two planar faces share: the part of their planes' line of intersection that
        /// lies on both triangulations. Other faces give Failure.
        /// </summary>
        /// <summary>Overlap when the curve touches the face's triangulation (within 1e-6 ft), else Disjoint.</summary>
        public SetComparisonResult Intersect(Curve curve)
        {
            IList<XYZ> points = curve.Tessellate();
            for (int i = 0; i + 1 < points.Count; i++)
                for (int k = 0; k <= 50; k++)
                {
                    XYZ p = points[i] + (points[i + 1] - points[i]) * (k / 50.0);
                    IntersectionResult r = Project(p);
                    if (r != null && r.Distance < 1.0e-6)
                        return SetComparisonResult.Overlap;
                }
            return SetComparisonResult.Disjoint;
        }

        /// <summary>The points where the curve (its tessellation) crosses the face's triangles: Overlap with them, else Disjoint.</summary>
        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results)
        {
            results = new IntersectionResultArray();
            IList<XYZ> points = curve.Tessellate();
            for (int i = 0; _mesh != null && i + 1 < points.Count; i++)
                for (int t = 0; t < _mesh.NumTriangles; t++)
                {
                    MeshTriangle tri = _mesh.get_Triangle(t);
                    XYZ a = tri.get_Vertex(0), e1 = tri.get_Vertex(1) - a, e2 = tri.get_Vertex(2) - a;
                    XYZ d = points[i + 1] - points[i];
                    XYZ p = d.CrossProduct(e2);
                    double det = e1.DotProduct(p);
                    if (System.Math.Abs(det) < 1.0e-12) continue;
                    XYZ s = points[i] - a;
                    double u = s.DotProduct(p) / det;
                    XYZ q = s.CrossProduct(e1);
                    double v = d.DotProduct(q) / det, w = e2.DotProduct(q) / det;
                    if (u < -1.0e-9 || v < -1.0e-9 || u + v > 1.0 + 1.0e-9 || w < -1.0e-9 || w > 1.0 + 1.0e-9) continue;
                    XYZ hit = points[i] + d * w;
                    if (results.Any(r => r.XYZPoint.IsAlmostEqualTo(hit))) continue;
                    UV uv;
                    try { uv = uvOf(hit); } catch (Autodesk.Revit.Exceptions.InvalidOperationException) { uv = null; }
                    results.Append(new IntersectionResult { XYZPoint = hit, UVPoint = uv, Distance = 0.0 });
                }
            return results.IsEmpty ? SetComparisonResult.Disjoint : SetComparisonResult.Overlap;
        }

        public FaceIntersectionFaceResult Intersect(Face face, out Curve result)
        {
            result = null;
            if (!(this is PlanarFace a) || !(face is PlanarFace b))
                return FaceIntersectionFaceResult.Failure;
            XYZ direction = a.FaceNormal.CrossProduct(b.FaceNormal);
            if (direction.GetLength() < 1.0e-9)
                return FaceIntersectionFaceResult.NonIntersecting;
            direction = direction.Normalize();
            // A point on both planes: solve along the in-plane direction of a toward b's plane.
            XYZ inA = direction.CrossProduct(a.FaceNormal);
            double t = (b.Origin - a.Origin).DotProduct(b.FaceNormal) / inA.DotProduct(b.FaceNormal);
            XYZ onBoth = a.Origin + inA * t;
            List<XYZ> vertices = _mesh.Vertices.Concat(face._mesh.Vertices).ToList();
            double reach = vertices.Max(v => v.DistanceTo(onBoth));
            List<XYZ> shared = new List<XYZ>();
            for (int i = 0; i <= 400; i++)
            {
                XYZ p = onBoth + direction * (-reach + 2.0 * reach * i / 400);
                if (Project(p).Distance < 1.0e-6 && face.Project(p).Distance < 1.0e-6)
                    shared.Add(p);
            }
            if (shared.Count < 2)
                return FaceIntersectionFaceResult.NonIntersecting;
            result = Line.CreateBound(shared.First(), shared.Last());
            return FaceIntersectionFaceResult.Intersecting;
        }
    }
}
