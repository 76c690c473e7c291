// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.VertexPositionNormalColored): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.DirectContext3D
{
    public class VertexPositionNormalColored
    {
        /// <summary>Three position floats, three normal floats and one packed colour.</summary>
        public static int GetSizeInFloats() => 7;
    }
}
