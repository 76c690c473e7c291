// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyBoolean): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyBoolean : AssetProperty
    {
        public AssetPropertyBoolean(string name, bool value)
            : base(name, AssetPropertyType.Boolean)
        {
            Value = value;
        }

        public bool Value { get; set; }
    }
}
