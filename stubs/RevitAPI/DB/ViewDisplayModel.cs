// Stand-in for the Revit API (Autodesk.Revit.DB.ViewDisplayModel): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>Display settings of a view.</summary>
    public class ViewDisplayModel
    {
        /// <summary>0 (opaque) to 100.</summary>
        public int Transparency { get; set; }
    }
}
