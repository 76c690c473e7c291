// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LoadCombinationType and LoadCombinationState): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    public enum LoadCombinationType
    {
        Combination,
        Envelope
    }

    public enum LoadCombinationState
    {
        Serviceability,
        Ultimate
    }
}
