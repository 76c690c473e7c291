// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.RebarContainer): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarContainer : Element
    {
        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetHostId() => HostId;
    }
}
