// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.BaseGraph): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>Results read back from a package: of one element and load case (null for none).</summary>
    public abstract class BaseGraph
    {
        public ElementId ElementId { get; internal set; }
        public ElementId LoadCaseId { get; internal set; }
        /// <summary>The measurement name of an arbitrary result, else the result type's name.</summary>
        public string Name { get; internal set; }
    }
}
