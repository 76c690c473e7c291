// Stand-in for the Revit API (Autodesk.Revit.DB.ReferencePoint): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A reference point element: its position and the hub it belongs to.</summary>
    public class ReferencePoint : Element
    {
        public XYZ Position { get; set; } = XYZ.Zero;

        public ElementId HubId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetHubId() => HubId;
    }
}
