// Stand-in for the Revit API (Autodesk.Revit.DB.BoundingBoxXYZ): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A box given by its corners in the coordinates of its transform.</summary>
    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;

        public XYZ Max { get; set; } = XYZ.Zero;

        public Transform Transform { get; set; } = Transform.Identity;

        public bool Enabled { get; set; } = true;
    }
}
