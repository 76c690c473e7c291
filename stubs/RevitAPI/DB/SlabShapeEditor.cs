// Stand-in for the Revit API (Autodesk.Revit.DB.SlabShapeEditor): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>The shape editing of a floor: whether its points were moved off the plane.</summary>
    public class SlabShapeEditor
    {
        public bool IsEnabled { get; set; }
    }
}
