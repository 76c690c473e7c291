// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.Camera): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.DirectContext3D
{
    public class Camera
    {
        public XYZ EyePosition { get; set; } = new XYZ(0, 0, 10);
        public XYZ ViewDirection { get; set; } = new XYZ(0, 0, -1);
        public XYZ UpDirection { get; set; } = new XYZ(0, 1, 0);
    }
}
