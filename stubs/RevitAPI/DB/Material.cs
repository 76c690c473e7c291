// Stand-in for the Revit API (Autodesk.Revit.DB.Material): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A material: its shading colour, transparency and appearance asset.</summary>
    public class Material : Element
    {
        public Color Color { get; set; } = new Color(127, 127, 127);

        /// <summary>0 (opaque) to 100.</summary>
        public int Transparency { get; set; }

        public ElementId AppearanceAssetId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The PropertySetElement holding the material's structural asset.</summary>
        public ElementId StructuralAssetId { get; set; } = ElementId.InvalidElementId;
    }
}
