// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LoadComponent): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>One factored member (load case or combination) of a load combination.</summary>
    public class LoadComponent
    {
        public LoadComponent(ElementId loadCaseOrCombinationId, double factor)
        {
            LoadCaseOrCombinationId = loadCaseOrCombinationId;
            Factor = factor;
        }

        public ElementId LoadCaseOrCombinationId { get; set; }

        public double Factor { get; set; }
    }
}
