// Stand-in for the Revit API (Autodesk.Revit.DB.WallFoundation): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class WallFoundation : Element
    {
        /// <summary>The wall the foundation carries.</summary>
        public ElementId WallId { get; set; } = ElementId.InvalidElementId;
    }
}
