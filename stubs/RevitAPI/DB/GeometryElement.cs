// Stand-in for the Revit API (Autodesk.Revit.DB.GeometryElement): not Revit's code, written from the add-ins' calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>The geometry objects of an element (solids, meshes, curves, instances).</summary>
    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;

        /// <summary>The stand-in's way to make one from geometry objects.</summary>
        public GeometryElement(IEnumerable<GeometryObject> objects, bool isElementGeometry = true)
        {
            _objects = new List<GeometryObject>(objects);
            IsElementGeometry = isElementGeometry;
        }

        /// <summary>True for the geometry of an element, false for symbol geometry.</summary>
        public bool IsElementGeometry { get; }

        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _objects.GetEnumerator();

        /// <summary>A copy of this geometry moved by the transform.</summary>
        public GeometryElement GetTransformed(Transform transform)
        {
            return new GeometryElement(_objects.Select(o => transformed(o, transform)), IsElementGeometry);
        }

        internal static GeometryObject transformed(GeometryObject geometry, Transform transform)
        {
            switch (geometry)
            {
                case Solid solid:
                    return new Solid(solid.Faces.Cast<Face>().Select(f => (Face)new TransformedFace(f, transform)));
                case Mesh mesh:
                    return mesh.Transformed(transform);
                case GeometryInstance instance:
                    return new GeometryInstance(instance.SymbolGeometry, transform.Multiply(instance.Transform));
                case GeometryElement element:
                    return element.GetTransformed(transform);
                default:
                    return geometry;
            }
        }

        /// <summary>
        /// The box around all points of the solids, meshes, points and curves of this geometry, axis-aligned
        /// in its coordinates; null when there are none.
        /// </summary>
        public BoundingBoxXYZ GetBoundingBox()
        {
            List<XYZ> points = Points().ToList();
            points.AddRange(_objects.OfType<Curve>().SelectMany(c => c.Tessellate()));
            if (points.Count == 0)
                return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)),
            };
        }

        /// <summary>All points of the solids, meshes and points, in the coordinates of this geometry.</summary>
        internal IEnumerable<XYZ> Points()
        {
            foreach (GeometryObject geometry in _objects)
            {
                switch (geometry)
                {
                    case Solid solid:
                        foreach (Face face in solid.Faces)
                        {
                            Mesh mesh = face.Triangulate();
                            if (mesh != null)
                                foreach (XYZ p in mesh.Vertices)
                                    yield return p;
                        }
                        break;
                    case Mesh mesh:
                        foreach (XYZ p in mesh.Vertices)
                            yield return p;
                        break;
                    case Point point:
                        yield return point.Coord;
                        break;
                    case GeometryInstance instance:
                        foreach (XYZ p in instance.GetInstanceGeometry().Points())
                            yield return p;
                        break;
                    case GeometryElement element:
                        foreach (XYZ p in element.Points())
                            yield return p;
                        break;
                }
            }
        }
    }
}
