// Stand-in for Dynamo (Autodesk.DesignScript.Geometry.Mesh): not Dynamo's code, written from the nodes' use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.DesignScript.Geometry
{
    public class Mesh : Geometry
    {
        private Mesh(Point[] vertices, IndexGroup[] faces)
        {
            VertexPositions = vertices;
            FaceIndices = faces;
        }

        public Point[] VertexPositions { get; }
        public IndexGroup[] FaceIndices { get; }

        /// <summary>A mesh of the given vertices; every face index must name one of them.</summary>
        public static Mesh ByPointsFaceIndices(IEnumerable<Point> vertexPositions, IEnumerable<IndexGroup> indices)
        {
            Point[] vertices = vertexPositions.ToArray();
            IndexGroup[] faces = indices.ToArray();
            foreach (IndexGroup face in faces)
            {
                if (new[] { face.A, face.B, face.C, face.D }.Any(i => i >= vertices.Length))
                    throw new ArgumentException("A face index is out of the range of the vertices.");
            }
            return new Mesh(vertices, faces);
        }
    }
}
