// Stand-in for the Revit API (Autodesk.Revit.DB.Solid): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Solid : GeometryObject
    {
        internal Solid(IEnumerable<Face> faces)
        {
            foreach (Face face in faces)
                Faces.Append(face);
        }

        public FaceArray Faces { get; } = new FaceArray();

        private IEnumerable<XYZ[]> triangles()
        {
            foreach (Face face in Faces)
            {
                Mesh mesh = face.Triangulate();
                if (mesh == null)
                    continue;
                for (int i = 0; i < mesh.NumTriangles; i++)
                {
                    MeshTriangle t = mesh.get_Triangle(i);
                    yield return new[] { t.get_Vertex(0), t.get_Vertex(1), t.get_Vertex(2) };
                }
            }
        }

        /// <summary>
        /// The pieces of the curve (taken between its end points as a straight line) inside the
        /// solid, or outside it: the line is cut where it crosses the faces' triangles.
        /// </summary>
        public SolidCurveIntersection IntersectWithCurve(Curve curve, SolidCurveIntersectionOptions options)
        {
            XYZ start = curve.GetEndPoint(0);
            XYZ end = curve.GetEndPoint(1);
            XYZ direction = end - start;
            List<double> cuts = new List<double>();
            foreach (XYZ[] t in triangles())
            {
                XYZ e1 = t[1] - t[0], e2 = t[2] - t[0];
                XYZ p = direction.CrossProduct(e2);
                double det = e1.DotProduct(p);
                if (System.Math.Abs(det) < 1.0e-12)
                    continue;
                XYZ s = start - t[0];
                double u = s.DotProduct(p) / det;
                XYZ q = s.CrossProduct(e1);
                double v = direction.DotProduct(q) / det;
                double at = e2.DotProduct(q) / det;
                if (u < -1.0e-9 || v < -1.0e-9 || u + v > 1.0 + 1.0e-9 || at < 0.0 || at > 1.0)
                    continue;
                if (!cuts.Exists(c => System.Math.Abs(c - at) < 1.0e-9))
                    cuts.Add(at);
            }
            cuts.Sort();
            List<double> bounds = new List<double>();
            if (options?.ResultType == SolidCurveIntersectionMode.CurveSegmentsOutside)
            {
                bounds.Add(0.0);
                bounds.AddRange(cuts);
                bounds.Add(1.0);
            }
            else
            {
                bounds.AddRange(cuts);
            }
            List<Curve> segments = new List<Curve>();
            for (int i = 0; i + 1 < bounds.Count; i += 2)
            {
                XYZ a = start + direction * bounds[i];
                XYZ b = start + direction * bounds[i + 1];
                if (a.DistanceTo(b) > 1.0e-9)
                    segments.Add(Line.CreateBound(a, b));
            }
            return new SolidCurveIntersection(segments);
        }

        /// <summary>The summed area of the faces' triangles.</summary>
        public double SurfaceArea
        {
            get
            {
                double area = 0.0;
                foreach (XYZ[] t in triangles())
                    area += 0.5 * (t[1] - t[0]).CrossProduct(t[2] - t[0]).GetLength();
                return area;
            }
        }

        /// <summary>The enclosed volume, from the faces' triangles (meaningful for closed solids).</summary>
        public double Volume
        {
            get
            {
                double volume = 0.0;
                foreach (XYZ[] t in triangles())
                    volume += t[0].DotProduct(t[1].CrossProduct(t[2])) / 6.0;
                return System.Math.Abs(volume);
            }
        }

        /// <summary>The box around the vertices of the faces' triangles.</summary>
        public BoundingBoxXYZ GetBoundingBox()
        {
            double[] min = { double.MaxValue, double.MaxValue, double.MaxValue };
            double[] max = { double.MinValue, double.MinValue, double.MinValue };
            foreach (XYZ[] t in triangles())
                foreach (XYZ p in t)
                    for (int i = 0; i < 3; i++)
                    {
                        min[i] = System.Math.Min(min[i], p[i]);
                        max[i] = System.Math.Max(max[i], p[i]);
                    }
            if (min[0] > max[0])
                return new BoundingBoxXYZ();
            return new BoundingBoxXYZ { Min = new XYZ(min[0], min[1], min[2]), Max = new XYZ(max[0], max[1], max[2]) };
        }

        /// <summary>The centre of the enclosed volume (closed solids), from the tetrahedra of the faces' triangles.</summary>
        public XYZ ComputeCentroid()
        {
            double volume = 0.0;
            XYZ sum = XYZ.Zero;
            foreach (XYZ[] t in triangles())
            {
                double v = t[0].DotProduct(t[1].CrossProduct(t[2])) / 6.0;
                volume += v;
                sum += (t[0] + t[1] + t[2]) * (v / 4.0);
            }
            return System.Math.Abs(volume) < 1.0e-12 ? XYZ.Zero : sum / volume;
        }

        /// <summary>The edges of the solid, given by its maker.</summary>
        public EdgeArray Edges { get; } = new EdgeArray();
    }
}
