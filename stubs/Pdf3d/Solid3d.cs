// Stand-in for the maker's 3D-PDF writer (elbenor.pdf3d.wrapper.Solid3d): not the maker's code, written from the callers in 012.
using System.Collections.Generic;

namespace elbenor.pdf3d.wrapper
{
    /// <summary>
    /// One named body of the 3D model: triangles (given one by one, or as a vertex and index
    /// buffer), its node path, colour, texture and the element information shown for it.
    /// </summary>
    public class Solid3d
    {
        private readonly List<Face> m_faces = new List<Face>();
        private readonly List<KeyValuePair<string, string>> m_attributes = new List<KeyValuePair<string, string>>();

        public string Name { get; private set; }
        public IList<Face> Faces { get { return m_faces; } }
        public float[] Positions { get; private set; }
        public int[] MeshFaces { get; private set; }
        public IList<string> NodeNames { get; private set; }
        public int[] Color { get; private set; }
        public int Opacity { get; private set; }
        public string Info { get; private set; }
        public IList<KeyValuePair<string, string>> Attributes { get { return m_attributes; } }
        public string TextureSource { get; private set; }

        public static Solid3d create(string name)
        {
            return new Solid3d { Name = name, NodeNames = new List<string>(), Opacity = 100 };
        }

        public void addFace(Face face)
        {
            m_faces.Add(face);
        }

        /// <summary>
        /// x, y, z of each vertex one after the other.
        /// </summary>
        public void setPositions(float[] positions)
        {
            Positions = positions;
        }

        /// <summary>
        /// Three vertex indices into the positions per triangle.
        /// </summary>
        public void setMeshFaces(int[] indices)
        {
            MeshFaces = indices;
        }

        public void setNodeName(List<string> names)
        {
            NodeNames = new List<string>(names);
        }

        /// <summary>
        /// Colour 0..255 per component and opacity in percent (100 = opaque).
        /// </summary>
        public void setColor(int red, int green, int blue, int opacity)
        {
            Color = new[] { red, green, blue };
            Opacity = opacity;
        }

        public void setSolidInfo(string info)
        {
            Info = info;
        }

        public void addSolidInfo(string key, string value)
        {
            m_attributes.Add(new KeyValuePair<string, string>(key, value));
        }

        public void setTextureSource(string imagePath)
        {
            TextureSource = imagePath;
        }

        /// <summary>
        /// Number of triangles, from whichever form the solid was given in.
        /// </summary>
        public int TriangleCount
        {
            get { return m_faces.Count + (MeshFaces == null ? 0 : MeshFaces.Length / 3); }
        }
    }
}
