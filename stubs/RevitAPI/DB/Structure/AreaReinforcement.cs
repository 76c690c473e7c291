// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AreaReinforcement): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>Reinforcement laid over an area of a host; its bars are RebarInSystem elements.</summary>
    public class AreaReinforcement : Element
    {
        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetHostId() => HostId;

        public List<ElementId> RebarInSystemIds { get; } = new List<ElementId>();

        public IList<ElementId> GetRebarInSystemIds() => new List<ElementId>(RebarInSystemIds);
    }
}
