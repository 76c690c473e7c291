// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalLink): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>An analytical link between two hubs: its end points and hubs; its type holds the fixities.</summary>
    public class AnalyticalLink : Element
    {
        public XYZ Start { get; set; }

        public XYZ End { get; set; }

        public ElementId StartHubId { get; set; } = ElementId.InvalidElementId;

    }
}
