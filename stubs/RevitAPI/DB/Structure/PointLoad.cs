// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.PointLoad): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A point load element: force and moment at a point.</summary>
    public class PointLoad : LoadBase
    {
        public XYZ Point { get; set; } = XYZ.Zero;

        public XYZ ForceVector { get; set; } = XYZ.Zero;

        public XYZ MomentVector { get; set; } = XYZ.Zero;
    }
}
