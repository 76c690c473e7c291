// Stand-in for the Revit API (Autodesk.Revit.DB.PropertySetElement): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>An element holding a material's structural asset.</summary>
    public class PropertySetElement : Element
    {
        private StructuralAsset _asset;

        /// <summary>The stand-in's way to make one around an asset.</summary>
        public PropertySetElement(StructuralAsset asset)
        {
            _asset = asset;
            Name = asset?.Name ?? "";
        }

        public StructuralAsset GetStructuralAsset() => _asset;

    }
}
