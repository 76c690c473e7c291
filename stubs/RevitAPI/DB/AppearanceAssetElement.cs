// Stand-in for the Revit API (Autodesk.Revit.DB.AppearanceAssetElement): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>An element holding a rendering (appearance) asset.</summary>
    public class AppearanceAssetElement : Element
    {
        public AppearanceAssetElement(Visual.Asset renderingAsset)
        {
            RenderingAsset = renderingAsset;
        }

        public Visual.Asset RenderingAsset { get; set; }

        public Visual.Asset GetRenderingAsset() => RenderingAsset;
    }
}
