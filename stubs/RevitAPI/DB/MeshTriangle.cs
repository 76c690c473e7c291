// Stand-in for the Revit API (Autodesk.Revit.DB.MeshTriangle): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class MeshTriangle
    {
        private readonly Mesh _mesh;
        private readonly int[] _indices;

        internal MeshTriangle(Mesh mesh, int[] indices)
        {
            _mesh = mesh;
            _indices = indices;
        }

        public int get_Index(int idx) => _indices[idx];

        public XYZ get_Vertex(int idx) => _mesh.Vertices[_indices[idx]];
    }
}
