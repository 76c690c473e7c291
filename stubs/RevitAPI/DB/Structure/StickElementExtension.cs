// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.StickElementExtension): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>How the end of an analytical stick is extended.</summary>
    public enum StickElementExtension
    {
        DefinedByForce
    }
}
