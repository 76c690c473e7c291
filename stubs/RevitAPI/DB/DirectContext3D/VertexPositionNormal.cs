// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.VertexPositionNormal): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.DirectContext3D
{
    public class VertexPositionNormal
    {
        public VertexPositionNormal(XYZ position, XYZ normal)
        {
            Position = position;
            Normal = normal;
        }

        public XYZ Position { get; set; }

        public XYZ Normal { get; set; }

        public static int GetSizeInFloats() => 6;
    }
}
