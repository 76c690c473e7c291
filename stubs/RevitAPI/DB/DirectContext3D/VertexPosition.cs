// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.VertexPosition): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.DirectContext3D
{
    public class VertexPosition
    {
        public VertexPosition(XYZ position)
        {
            Position = position;
        }

        public XYZ Position { get; set; }

        public static int GetSizeInFloats() => 3;
    }
}
