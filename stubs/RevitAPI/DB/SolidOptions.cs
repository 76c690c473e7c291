// Stand-in for the Revit API (Autodesk.Revit.DB.SolidOptions): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class SolidOptions
    {
        public SolidOptions(ElementId materialId, ElementId graphicsStyleId)
        {
            MaterialId = materialId;
            GraphicsStyleId = graphicsStyleId;
        }

        public ElementId MaterialId { get; set; }

        public ElementId GraphicsStyleId { get; set; }
    }
}
