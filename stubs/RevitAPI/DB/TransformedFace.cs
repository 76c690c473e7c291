// Stand-in for the Revit API (Autodesk.Revit.DB.TransformedFace): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A face of a transformed solid: the source face's triangulation, moved.</summary>
    internal class TransformedFace : Face
    {
        internal TransformedFace(Face source, Transform transform)
        {
            Mesh mesh = source.Triangulate();
            _mesh = mesh?.Transformed(transform);
        }
    }
}
