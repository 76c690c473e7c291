// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.PathReinforcement): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>Reinforcement laid along a path in a host; its bars are RebarInSystem elements.</summary>
    public class PathReinforcement : Element
    {
        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetHostId() => HostId;

        public List<ElementId> RebarInSystemIds { get; } = new List<ElementId>();

        public IList<ElementId> GetRebarInSystemIds() => new List<ElementId>(RebarInSystemIds);

        public PathReinforcementType PathReinforcementType => Document?.GetElement(GetTypeId()) as PathReinforcementType;
    }
}
