// Stand-in for the Revit API (Autodesk.Revit.DB.GeometryCreationUtilities): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Solids are given by their side faces; no caps are made.</summary>
    public static class GeometryCreationUtilities
    {
        /// <summary>Ruled faces between the i-th curves of each pair of consecutive loops.</summary>
        public static Solid CreateLoftGeometry(IList<CurveLoop> profileLoops, SolidOptions solidOptions)
        {
            if (profileLoops == null || profileLoops.Count < 2)
                throw new ArgumentException("A loft needs at least two loops.");
            List<Face> faces = new List<Face>();
            for (int k = 0; k + 1 < profileLoops.Count; k++)
            {
                List<Curve> c0 = profileLoops[k].ToList();
                List<Curve> c1 = profileLoops[k + 1].ToList();
                if (c0.Count != c1.Count)
                    throw new ArgumentException("The loops of a loft must have the same number of curves.");
                for (int i = 0; i < c0.Count; i++)
                    faces.Add(new RuledFace(c0[i], c1[i]));
            }
            return new Solid(faces);
        }

        /// <summary>
        /// The first profile loop (taken as the polygon of its tessellated curves) moved along the
        /// direction by the distance: a flat side face per polygon edge and, unlike the other
        /// solids here, the two flat caps (ear-clipped), so the solid is closed.
        /// </summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            if (profileLoops == null || profileLoops.Count == 0)
                throw new ArgumentException("An extrusion needs a profile loop.");
            List<XYZ> polygon = new List<XYZ>();
            foreach (Curve curve in profileLoops[0])
                foreach (XYZ p in curve.Tessellate())
                    if (polygon.Count == 0 || !polygon[polygon.Count - 1].IsAlmostEqualTo(p))
                        polygon.Add(p);
            if (polygon.Count > 1 && polygon[0].IsAlmostEqualTo(polygon[polygon.Count - 1]))
                polygon.RemoveAt(polygon.Count - 1);
            if (polygon.Count < 3)
                throw new ArgumentException("The profile loop encloses no area.");

            XYZ offset = extrusionDir.Normalize() * extrusionDist;
            List<Face> faces = new List<Face>();
            for (int i = 0; i < polygon.Count; i++)
            {
                XYZ a = polygon[i], b = polygon[(i + 1) % polygon.Count];
                var quad = new Mesh(new List<XYZ> { a, b, b + offset, a + offset }, new List<int[]> { new[] { 0, 1, 2 }, new[] { 0, 2, 3 } });
                faces.Add(new PlanarFace(quad, a, (b - a).CrossProduct(offset).Normalize()));
            }

            XYZ normal = XYZ.Zero;
            for (int i = 0; i < polygon.Count; i++)
                normal = normal + polygon[i].CrossProduct(polygon[(i + 1) % polygon.Count]);
            normal = normal.Normalize();
            List<int[]> cap = earClip(polygon, normal);
            faces.Add(new PlanarFace(new Mesh(polygon, cap.ConvertAll(t => new[] { t[0], t[2], t[1] })), polygon[0], normal.Negate()));
            faces.Add(new PlanarFace(new Mesh(polygon.ConvertAll(p => p + offset), cap), polygon[0] + offset, normal));
            return new Solid(faces);
        }

        /// <summary>Triangles of a simple polygon with the given normal, counter-clockwise about it.</summary>
        private static List<int[]> earClip(List<XYZ> polygon, XYZ normal)
        {
            List<int> left = Enumerable.Range(0, polygon.Count).ToList();
            List<int[]> triangles = new List<int[]>();
            int guard = 0;
            while (left.Count > 3 && guard++ < 10000)
            {
                bool clipped = false;
                for (int i = 0; i < left.Count; i++)
                {
                    int ia = left[(i + left.Count - 1) % left.Count], ib = left[i], ic = left[(i + 1) % left.Count];
                    XYZ a = polygon[ia], b = polygon[ib], c = polygon[ic];
                    if ((b - a).CrossProduct(c - b).DotProduct(normal) <= 1.0e-12)
                        continue;
                    bool inside = false;
                    foreach (int k in left)
                    {
                        if (k == ia || k == ib || k == ic)
                            continue;
                        XYZ p = polygon[k];
                        if ((b - a).CrossProduct(p - a).DotProduct(normal) >= 0 && (c - b).CrossProduct(p - b).DotProduct(normal) >= 0 && (a - c).CrossProduct(p - c).DotProduct(normal) >= 0)
                        {
                            inside = true;
                            break;
                        }
                    }
                    if (inside)
                        continue;
                    triangles.Add(new[] { ia, ib, ic });
                    left.RemoveAt(i);
                    clipped = true;
                    break;
                }
                if (!clipped)
                    break;
            }
            if (left.Count == 3)
                triangles.Add(new[] { left[0], left[1], left[2] });
            return triangles;
        }

        /// <summary>Each profile curve turned about the frame's Z axis from startAngle to endAngle.</summary>
        public static Solid CreateRevolvedGeometry(Frame coordinateFrame, IList<CurveLoop> profileLoops, double startAngle, double endAngle)
        {
            List<Face> faces = new List<Face>();
            foreach (CurveLoop loop in profileLoops)
                foreach (Curve curve in loop)
                    faces.Add(new RevolvedFace(curve, coordinateFrame.Origin, coordinateFrame.BasisZ, startAngle, endAngle));
            return new Solid(faces);
        }

        /// <summary>
        /// The profile moved along a path of lines (the profile stays parallel to itself): ruled
        /// faces between each profile curve before and after every path line.
        /// </summary>
        public static Solid CreateSweptGeometry(CurveLoop sweepPath, int pathAttachmentCrvIdx, double pathAttachmentParam, IList<CurveLoop> profileLoops)
        {
            List<Face> faces = new List<Face>();
            XYZ offset = XYZ.Zero;
            foreach (Curve pathCurve in sweepPath)
            {
                if (!(pathCurve is Line))
                    throw new ArgumentException("The stand-in sweeps along lines only.");
                XYZ step = pathCurve.GetEndPoint(1) - pathCurve.GetEndPoint(0);
                foreach (CurveLoop loop in profileLoops)
                    foreach (Curve curve in loop)
                        faces.Add(new RuledFace(curve.CreateTransformed(Transform.CreateTranslation(offset)), curve.CreateTransformed(Transform.CreateTranslation(offset + step))));
                offset = offset + step;
            }
            return new Solid(faces);
        }
    }
}
