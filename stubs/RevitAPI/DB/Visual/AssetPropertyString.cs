// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyString): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyString : AssetProperty
    {
        public AssetPropertyString(string name, string value)
            : base(name, AssetPropertyType.String)
        {
            Value = value;
        }

        public string Value { get; set; }
    }
}
