// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.VertexFormatBits, PrimitiveType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.DirectContext3D
{
    public enum VertexFormatBits
    {
        Position,
        PositionColored,
        PositionNormal,
        PositionNormalColored
    }

    public enum PrimitiveType
    {
        TriangleList,
        LineList,
        PointList
    }
}
