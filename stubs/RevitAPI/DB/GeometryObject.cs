// Stand-in for the Revit API (Autodesk.Revit.DB.GeometryObject): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public abstract class GeometryObject
    {
        /// <summary>The graphics style (line style or subcategory) of the object, or InvalidElementId.</summary>
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The reference to the object, when the geometry was computed with references.</summary>
        public Reference Reference { get; set; }
    }
}
