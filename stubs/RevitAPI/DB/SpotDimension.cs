// Stand-in for the Revit API (Autodesk.Revit.DB.SpotDimension): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A spot elevation or coordinate in a view.</summary>
    public class SpotDimension : Element
    {
    }
}
