// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.Asset): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Visual
{
  /// <summary>A rendering asset: named properties.</summary>
  public class Asset : AssetProperty
  {
    private readonly System.Collections.Generic.List<AssetProperty> _properties = new System.Collections.Generic.List<AssetProperty>();

    public Asset()
      : base(AssetPropertyType.Asset)
    {
    }

    public string Name { get; set; } = "";
    public string Title { get; set; } = "";
    public int Size => _properties.Count;
    public string LibraryName { get; set; } = "";
    public AssetProperty Get(int index) => _properties[index];

  }
}
