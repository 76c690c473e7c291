// Stand-in for the Revit API (Autodesk.Revit.DB.Mesh): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Mesh : GeometryObject
    {
        private readonly List<int[]> _triangles;

        internal Mesh(IList<XYZ> vertices, List<int[]> triangles)
        {
            Vertices = new List<XYZ>(vertices);
            _triangles = triangles;
        }

        public IList<XYZ> Vertices { get; }

        public int NumTriangles => _triangles.Count;

        public MeshTriangle get_Triangle(int idx) => new MeshTriangle(this, _triangles[idx]);

        /// <summary>A copy with every vertex moved by the transform.</summary>
        internal Mesh Transformed(Transform transform)
        {
            List<XYZ> vertices = new List<XYZ>();
            foreach (XYZ p in Vertices)
                vertices.Add(transform.OfPoint(p));
            return new Mesh(vertices, _triangles.ConvertAll(t => (int[])t.Clone()));
        }

        /// <summary>One unit normal per triangle, from its winding.</summary>
        public IList<XYZ> GetNormals()
        {
            List<XYZ> normals = new List<XYZ>();
            foreach (int[] t in _triangles)
                normals.Add((Vertices[t[1]] - Vertices[t[0]]).CrossProduct(Vertices[t[2]] - Vertices[t[0]]).Normalize());
            return normals;
        }

        /// <summary>
        /// Triangles over a grid of rows x columns points (row-major); triangles that collapse
        /// to no area are left out.
        /// </summary>
        internal static Mesh FromGrid(List<XYZ> points, int rows, int columns)
        {
            List<int[]> triangles = new List<int[]>();
            for (int r = 0; r + 1 < rows; r++)
            {
                for (int c = 0; c + 1 < columns; c++)
                {
                    int a = r * columns + c, b = a + 1, d = a + columns, e = d + 1;
                    foreach (int[] t in new[] { new[] { a, b, e }, new[] { a, e, d } })
                    {
                        if ((points[t[1]] - points[t[0]]).CrossProduct(points[t[2]] - points[t[0]]).GetLength() > 1.0e-12)
                            triangles.Add(t);
                    }
                }
            }
            return new Mesh(points, triangles);
        }
    }
}
