// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyReference): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyReference : AssetProperty
    {
        public AssetPropertyReference(string name)
            : base(name, AssetPropertyType.Reference)
        {
        }
    }
}
