// Stand-in for the Revit API (Autodesk.Revit.DB.Phase): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A construction phase of the project.</summary>
    public class Phase : Element
    {
    }
}
