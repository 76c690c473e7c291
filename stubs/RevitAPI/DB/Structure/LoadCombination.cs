// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LoadCombination): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A load combination element: factored load cases or combinations.</summary>
    public class LoadCombination : Element
    {
    }
}
