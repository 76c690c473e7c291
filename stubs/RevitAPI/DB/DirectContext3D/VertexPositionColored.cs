// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.VertexPositionColored): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.DirectContext3D
{
    public class VertexPositionColored
    {
        /// <summary>Three position floats and one packed colour.</summary>
        public static int GetSizeInFloats() => 4;
    }
}
