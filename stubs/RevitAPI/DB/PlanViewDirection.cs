// Stand-in for the Revit API (Autodesk.Revit.DB.PlanViewDirection): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>Whether a plan view looks down (floor plan) or up (ceiling plan).</summary>
    public enum PlanViewDirection { Down, Up }
}
