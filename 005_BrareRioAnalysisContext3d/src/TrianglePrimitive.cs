/*
 * Turns Revit faces, meshes or an indexed vertex list into a DirectContext3D triangle-list
 * primitive with a position and a normal per vertex. Each constructor fills the inherited vertex
 * list and the triangle index list. Then init sets the primitive type, vertex format and box, and
 * calculates normals when their count does not match the vertex count. The buffer overrides fill
 * the index buffer and report counts and sizes from that same triangle list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using DB = Autodesk.Revit.DB;


namespace BrareRio.Analysis.Context3d
{
    public class TrianglePrimitive : RenderPrimitive
    {
        private List<(int, int, int)> _indices = new List<(int, int, int)>();

        #region constructors

        private TrianglePrimitive()
        { }

        /// <summary>
        /// Each face is triangulated into a mesh, and the meshes are merged as in initMesh. Null or
        /// empty input leaves the primitive without geometry, and init is not run.
        /// </summary>
        public TrianglePrimitive(List<Face> faces)
        {
            if (faces == null) { return; }
            if (!faces.Any()) { return; }

            List<Mesh> meshes = new List<Mesh>();
            foreach (Face face in faces)
            {
                Mesh triangulated = face.Triangulate();
                meshes.Add(triangulated);
            }
            initMesh(meshes);
            init();
        }

        public TrianglePrimitive(List<Mesh> meshes)
        {
            if (meshes == null) { return; }
            if (!meshes.Any()) { return; }

            initMesh(meshes);
            init();
        }

        /// <summary>
        /// Given normals survive only if there is exactly one per vertex; otherwise init replaces
        /// them with calculated ones.
        /// </summary>
        public TrianglePrimitive(List<XYZ> vertices, List<(int, int, int)> indices, List<XYZ> normals=null)
        {
            if (vertices == null) { return; }
            if (!vertices.Any()) { return; }
            if (indices == null) { return; }
            if (!indices.Any()) { return; }

            _vertices.AddRange(vertices);
            _indices.AddRange(indices);
            if (normals != null && normals.Any())
            {
                _normals.AddRange(normals);
            }
            init();
        }
        #endregion

        /// <summary>
        /// Meshes are concatenated into one vertex list, so each mesh's local indices are shifted
        /// by the vertex count of the meshes before it. After two meshes of 4 vertices each, a
        /// triangle (0, 1, 2) of the third mesh becomes (8, 9, 10).
        /// </summary>
        private void initMesh(List<Mesh> meshList)
        {
            int totalOffset = 0;
            foreach (Mesh mesh in meshList)
            {
                IList<XYZ> meshNormals = mesh.GetNormals();

                _vertices.AddRange(mesh.Vertices);

                for (int i = 0; i < mesh.NumTriangles; i++)
                {
                    MeshTriangle triangle = mesh.get_Triangle(i);
                    int a = (int) triangle.get_Index(0) + totalOffset;
                    int b = (int) triangle.get_Index(1) + totalOffset;
                    int c = (int) triangle.get_Index(2) + totalOffset;
                    _indices.Add((a, b, c));
                }
                totalOffset += mesh.Vertices.Count;
            }
        }

        private void init()
        {
            Type = PrimitiveType.TriangleList;
            VFBits = VertexFormatBits.PositionNormal;
            setBoundingBox();

            // initMesh adds no normals, so faces and meshes that yield vertices get their normals
            // calculated here.
            if (_vertices.Any())
            {
                if (_vertices.Count != _normals.Count)
                {
                    calcNormals();
                }
            }
        }

        /// <summary>
        /// Each vertex gets the plain average of the normals of the triangles that use it. A
        /// triangle's normal is the unit vector of (b - a) × (c - a), so its direction follows the
        /// winding. The average is not renormalised: a cube corner shared by three perpendicular
        /// sides gets (-1/3,-1/3,-1/3), of length about 0.577. A vertex that no triangle uses gets
        /// the zero vector.
        /// </summary>
        private void calcNormals()
        {
            _normals.Clear();
            List<XYZ>[] normalLists = new List<XYZ>[_vertices.Count];

            for (int i = 0; i < _vertices.Count; i++)
            {
                normalLists[i] = new List<XYZ>();
            }

            foreach (var indices in _indices)
            {
                XYZ p1 = _vertices[indices.Item2] - _vertices[indices.Item1];
                XYZ p2 = _vertices[indices.Item3] - _vertices[indices.Item1];
                XYZ normal = p1.CrossProduct(p2).Normalize();

                normalLists[indices.Item1].Add(normal);
                normalLists[indices.Item2].Add(normal);
                normalLists[indices.Item3].Add(normal);
            }

            for (int i = 0; i < _vertices.Count; i++)
            {
                XYZ sum = XYZ.Zero;
                int cnt = 0;
                foreach (XYZ normal in normalLists[i])
                {
                    sum += normal;
                    ++cnt;
                }
                XYZ normalRes = cnt == 0 ? sum : sum * (1.0 / cnt);
                _normals.Add(normalRes);
            }
        }

        #region buffer
        /// <summary>
        /// Writes one IndexTriangle per entry of the triangle list into the index buffer. The using
        /// block disposes the stream once all triangles are added.
        /// </summary>
        protected override void fillIBuffer()
        {
            using (IndexStreamTriangle stream = IBuffer.GetIndexStreamTriangle())
            {
                foreach (var indices in _indices)
                {
                    IndexTriangle t = new IndexTriangle(indices.Item1, indices.Item2, indices.Item3);
                    stream.AddTriangle(t);
                }
            }
        }

        /// <summary>
        /// Only the triangle list is copied onto an instance made with the empty constructor; no
        /// other fields are set here.
        /// </summary>
        protected override RenderPrimitive duplicateSub()
        {
            TrianglePrimitive duplicate = new TrianglePrimitive();
            duplicate._indices = new List<(int, int, int)>(_indices);
            return duplicate;
        }

        protected override int getITypeSizeInShortInts()
        {
            return IndexTriangle.GetSizeInShortInts();
        }

        protected override bool geometryAvailable()
        {
            return _indices != null && _indices.Any();
        }

        /// <summary>
        /// Each triangle takes three indices, so the twelve triangles of BasicShapes.Cube8 give 36.
        /// </summary>
        protected override int getIndexCount()
        {
            return _indices.Count * 3;
        }

        protected override int getPrimitiveCount()
        {
            return _indices.Count;
        }

        #endregion
    }
}
