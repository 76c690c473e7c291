// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LoadBase): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>Base of the structural load elements: host, load case and orientation.</summary>
    public abstract class LoadBase : Element
    {
        public ElementId HostElementId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The host element of a hosted load, or null.</summary>
        public AnalyticalModel HostElement => Document?.GetElement(HostElementId) as AnalyticalModel;

        public ElementId LoadCaseId { get; set; } = ElementId.InvalidElementId;

        public LoadCase LoadCase => Document?.GetElement(LoadCaseId) as LoadCase;

        public string LoadCaseName => LoadCase?.Name ?? string.Empty;

        /// <summary>The load case's subcategory name: the load case name.</summary>
        public string LoadCategoryName => LoadCaseName;

        public string LoadNatureName => (LoadCase == null ? null : Document?.GetElement(LoadCase.NatureId))?.Name ?? string.Empty;

        public bool IsHosted => HostElementId != ElementId.InvalidElementId;

        public LoadOrientTo OrientTo { get; set; } = LoadOrientTo.Project;

        public ElementId WorkPlaneId { get; set; } = ElementId.InvalidElementId;
    }
}
