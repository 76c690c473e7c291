/*
 * Builds small test shapes as RenderShape objects centred on the origin: a cube from Revit lines
 * and lofted faces, a cube from a hand-written triangle list, a revolved sphere, and a mix that
 * places scaled cube copies around the sphere. Each builder creates Revit geometry, hands it to
 * RenderShape.Append with a PhongColors set and returns the shape. Combined1 calls the other
 * builders and reuses their results through transformed appends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using DB = Autodesk.Revit.DB;

namespace BrareRio.Analysis.Context3d
{
    public static class BasicShapes
    {

        public static RenderShape Cube()
        {
            // Corners of a cube of edge length 2. Indices 0–3 lie on z = -1 and 4–7 on z = +1,
            // each ring running counterclockwise seen from above, so point i sits directly below
            // point i + 4.
            List<XYZ> pts = new List<XYZ>
            {
                new XYZ(-1, -1, -1),
                new XYZ(1, -1, -1),
                new XYZ(1, 1, -1),
                new XYZ(-1, 1,-1),
                new XYZ(-1, -1, 1),
                new XYZ(1, -1, 1),
                new XYZ(1, 1, 1),
                new XYZ(-1, 1, 1)
            };

            // Edges 0–3 are the vertical ones, 4–7 the bottom ring and 8–11 the top ring. Each
            // runs from its first point to its second, and the lofts below depend on that
            // direction.
            List<Curve> edges = new List<Curve>
            {
                Line.CreateBound(pts[0], pts[4]),
                Line.CreateBound(pts[1], pts[5]),
                Line.CreateBound(pts[2], pts[6]),
                Line.CreateBound(pts[3], pts[7]),
                Line.CreateBound(pts[0], pts[1]),
                Line.CreateBound(pts[1], pts[2]),
                Line.CreateBound(pts[2], pts[3]),
                Line.CreateBound(pts[3], pts[0]),
                Line.CreateBound(pts[4], pts[5]),
                Line.CreateBound(pts[5], pts[6]),
                Line.CreateBound(pts[6], pts[7]),
                Line.CreateBound(pts[7], pts[4]),
            };

            CurveLoop l1 = new CurveLoop(); l1.Append(edges[7]);
            // Each loop holds a single cube edge used as a loft section. Edge 5 runs from pts[1]
            // to pts[2] with y rising, while edge 7 runs from pts[3] to pts[0] with y falling.
            // Flipping this loop makes both sections of the bottom face run the same way.
            CurveLoop l2 = new CurveLoop(); l2.Append(edges[5]);l2.Flip();
            CurveLoop l3 = new CurveLoop(); l3.Append(edges[11]);
            // Edge 9 runs from pts[5] to pts[6], and flipping it matches the direction of edge 11,
            // which runs from pts[7] to pts[4].
            CurveLoop l4 = new CurveLoop(); l4.Append(edges[9]);l4.Flip();
            CurveLoop l5 = new CurveLoop(); l5.Append(edges[0]); 
            CurveLoop l6 = new CurveLoop(); l6.Append(edges[1]);
            CurveLoop l7 = new CurveLoop(); l7.Append(edges[3]);
            CurveLoop l8 = new CurveLoop(); l8.Append(edges[2]);

            // One pair of parallel edges per cube side: bottom (5, 7), top (11, 9), x = -1 (7,
            // 11), x = +1 (9, 5), y = -1 (1, 0) and y = +1 (3, 2). Loops l1 to l4 each appear in
            // two pairs.
            List<List<CurveLoop>> loops = new List<List<CurveLoop>>
            {
                new List<CurveLoop>{ l2, l1 },
                new List<CurveLoop>{ l3, l4 },
                new List<CurveLoop>{ l1, l3 },
                new List<CurveLoop>{ l4, l2 },
                new List<CurveLoop>{ l6, l5 },
                new List<CurveLoop>{ l7, l8 }
            };

            List<Face> faces = new List<Face>();
            SolidOptions emptyOptions = new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId);
            
            foreach (var loop in loops)
            {
                // Only the first face of each loft solid is kept, which gives six faces from the
                // six pairs.
                Solid solid = GeometryCreationUtilities.CreateLoftGeometry(loop, emptyOptions);
                faces.Add(solid.Faces[0]);
            }

            // The faces get red diffuse, blue specular and transparency 0.8. The edges below get a
            // green set made by the single-colour constructor.
            PhongColors phong = new PhongColors()
            {
                Ambient = new Color(10,10,10),
                Diffuse = new Color(255, 0, 0),
                Specular= new Color(0, 0, 255),
                Emissive = new Color(0,0,0),
                Glossiness = 1.0,
                Transparency = 0.8
            };

            RenderShape shape = new RenderShape();
            shape.Append(edges, new PhongColors(new DB.Color(0, 255, 0)));
            shape.Append(faces, phong);
            
            return shape;
        }

        public static RenderShape Cube8()
        {
            List<XYZ> pts = new List<XYZ>
            {
                new XYZ(-1, -1, -1),
                new XYZ(1, -1, -1),
                new XYZ(1, 1, -1),
                new XYZ(-1, 1,-1),
                new XYZ(-1, -1, 1),
                new XYZ(1, -1, 1),
                new XYZ(1, 1, 1),
                new XYZ(-1, 1, 1)
            };

            // Two triangles per cube side, as indices into pts. The winding sets each face normal,
            // because TrianglePrimitive uses (b - a) × (c - a). For (3, 1, 0) this is (2,-2,0) ×
            // (0,-2,0) = (0,0,-4), which points out of the bottom face.
            List<(int, int, int)> tris = new List<(int, int, int)>
            {
                (3, 1, 0),      // basis xy ..-
                (3, 2, 1),
                (4, 5, 7),      // basis xy +-+
                (5, 6, 7),
                (3, 0, 4),      // basis xz ..-
                (3, 4, 7),
                (1, 2, 5),      // basis xz .-+
                (2, 6, 5),
                (0, 1, 4),      // basis yz .--
                (4, 1, 5),
                (2, 3, 7),      // basis yz .++
                (7, 6, 2)
            };

            RenderShape shape = new RenderShape();
            shape.Append(pts, tris, new PhongColors(new Color(50, 50, 250)));
            return shape;

        }

        public static RenderShape Sphere()
        {
            Arc a1 = Arc.Create(new XYZ(-1, 0, 0), new XYZ(1, 0, 0), new XYZ(0, -1, 0));
            Arc a2 = Arc.Create(new XYZ(1, 0, 0), new XYZ(-1, 0, 0), new XYZ(0, 1, 0));

            CurveLoop l1 = new CurveLoop();
            l1.Append(a1);
            l1.Append(a2);

            Arc a3 = Arc.Create(new XYZ(0, 0, -1), new XYZ(0, 0, 1), new XYZ(-1, 0, 0));
            Line m1 = Line.CreateBound(new XYZ(0, 0, 1), new XYZ(0, 0, -1));
            Arc a4 = Arc.Create(new XYZ(0, 0, 1), new XYZ(0, 0, -1), new XYZ(1, 0, 0));
            Line m2 = Line.CreateBound(new XYZ(0, 0, -1), new XYZ(0, 0, 1));
            CurveLoop l2 = new CurveLoop();
            l2.Append(a4);
            l2.Append(m2);

            // A default Frame is the origin with the standard axes, so the half-circle profile a4
            // + m2 turns a full 2π about the z axis. Its first two faces are passed on with the
            // default colours.
            Solid s = GeometryCreationUtilities.CreateRevolvedGeometry(new Frame(), new List<CurveLoop> { l2 }, 0, 2 * Math.PI);
            List<Face> faces = new List<Face>();
            faces.Add(s.Faces[0]);
            faces.Add(s.Faces[1]);
            RenderShape shape = new RenderShape();
            shape.Append(faces, new PhongColors());

            return shape;
            
        }

        public static RenderShape Combined1()
        {
            RenderShape combined = new RenderShape();

            RenderShape c = Cube();
            RenderShape s = Sphere();

            
            // Scaling applies first and the translation second, so each copy is a cube of edge 1
            // centred on a bottom corner of the sphere's box. For example, t1 maps the cube's span
            // -1..1 to -1.5..-0.5 on every axis.
            Transform scaling = Transform.Identity.ScaleBasis(0.5);
            Transform t1 = Transform.CreateTranslation(new XYZ(-1, -1, -1)) * scaling;
            Transform t2 = Transform.CreateTranslation(new XYZ(-1, 1, -1)) * scaling;
            Transform t3 = Transform.CreateTranslation(new XYZ(1, 1, -1)) * scaling;
            Transform t4 = Transform.CreateTranslation(new XYZ(1, -1, -1)) * scaling;
            
            // Each append adds copies of the cube's primitives through the transform, so one
            // source shape is placed four times. The sphere is appended without a transform.
            combined.Append(c, t1);
            combined.Append(c, t2);
            combined.Append(c, t3);
            combined.Append(c, t4);
            combined.Append(s);

            return combined;
        }
    }
}
