// Stand-in for the Revit API (Autodesk.Revit.DB.Dimension): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A dimension in a view between the references it measures, along a line.</summary>
    public class Dimension : Element
    {
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
        public Line Curve { get; internal set; }
        public ReferenceArray References { get; internal set; }
        public DimensionType DimensionType { get; internal set; }
    }
}
