// Stand-in for the Revit API (Autodesk.Revit.DB.GraphicsStyle): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A line or object style: it stands for a category or subcategory.</summary>
    public class GraphicsStyle : Element
    {
        public Category GraphicsStyleCategory { get; set; }
    }
}
