// Stand-in for the Revit API (Autodesk.Revit.DB.FilterElement): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>Base of the named view filters (parameter and selection filters).</summary>
    public abstract class FilterElement : Element
    {
    }
}
