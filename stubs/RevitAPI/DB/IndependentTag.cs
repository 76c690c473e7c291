// Stand-in for the Revit API (Autodesk.Revit.DB.IndependentTag): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A tag of an element in a view.</summary>
    public class IndependentTag : Element
    {
        public bool HasLeader { get; set; }

        public LeaderEndCondition LeaderEndCondition { get; set; } = LeaderEndCondition.Attached;

        public XYZ LeaderEnd { get; set; } = XYZ.Zero;

        public XYZ TagHeadPosition { get; set; } = XYZ.Zero;

        public string TagText { get; set; } = "";

        public ElementId TaggedLocalElementId { get; set; } = ElementId.InvalidElementId;
    }
}
