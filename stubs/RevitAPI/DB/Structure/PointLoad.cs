// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.PointLoad): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A point load element: force and moment at a point.</summary>
    public class PointLoad : LoadBase
    {
        public XYZ Point { get; set; } = XYZ.Zero;

        public XYZ ForceVector { get; set; } = XYZ.Zero;

        public XYZ MomentVector { get; set; } = XYZ.Zero;

        /// <summary>The load's geometry: its point.</summary>
        public override System.Collections.Generic.List<GeometryObject> GeometryObjects => new System.Collections.Generic.List<GeometryObject> { DB.Point.Create(Point) };

        /// <summary>A new (non-hosted) point load at the point, added to the document.</summary>
        public static PointLoad Create(Document document, XYZ point, XYZ forceVector, XYZ momentVector, PointLoadType symbol, SketchPlane plane)
        {
            document.CheckModifiable();
            var load = new PointLoad
            {
                Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_PointLoads), TypeId = symbol?.Id ?? ElementId.InvalidElementId,
                Point = point, ForceVector = forceVector, MomentVector = momentVector, WorkPlaneId = plane?.Id ?? ElementId.InvalidElementId,
            };
            document.AddElement(load);
            return load;
        }
    }
}
