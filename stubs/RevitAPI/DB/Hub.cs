// Stand-in for the Revit API (Autodesk.Revit.DB.Hub): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A hub: the connection element reference points belong to.</summary>
    public class Hub : Element
    {
    }
}
