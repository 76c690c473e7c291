// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LineLoad): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A line load element: forces and moments at the start and end of its curve.</summary>
    public class LineLoad : LoadBase
    {
        public Curve Curve { get; set; }

        public Curve GetCurve() => Curve;

        /// <summary>The load's geometry: its curve.</summary>
        public override System.Collections.Generic.List<GeometryObject> GeometryObjects => new System.Collections.Generic.List<GeometryObject> { Curve };

        public XYZ StartPoint => Curve?.GetEndPoint(0);

        public XYZ EndPoint => Curve?.GetEndPoint(1);

        public XYZ ForceVector1 { get; set; } = XYZ.Zero;

        public XYZ ForceVector2 { get; set; } = XYZ.Zero;

        public XYZ MomentVector1 { get; set; } = XYZ.Zero;

        public XYZ MomentVector2 { get; set; } = XYZ.Zero;

        public bool IsProjected { get; set; }

        /// <summary>A new (non-hosted) uniform line load from start to end, added to the document.</summary>
        public static LineLoad Create(Document document, XYZ startPoint, XYZ endPoint, XYZ forceVector, XYZ momentVector, LineLoadType symbol, SketchPlane plane)
        {
            document.CheckModifiable();
            var load = new LineLoad
            {
                Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_LineLoads), TypeId = symbol?.Id ?? ElementId.InvalidElementId,
                Curve = Line.CreateBound(startPoint, endPoint), ForceVector1 = forceVector, ForceVector2 = forceVector,
                MomentVector1 = momentVector, MomentVector2 = momentVector, WorkPlaneId = plane?.Id ?? ElementId.InvalidElementId,
            };
            document.AddElement(load);
            return load;
        }
    }
}
