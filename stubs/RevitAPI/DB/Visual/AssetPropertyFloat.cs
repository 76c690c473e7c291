// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyFloat): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyFloat : AssetProperty
    {
        public AssetPropertyFloat(string name, float value)
            : base(name, AssetPropertyType.Float)
        {
            Value = value;
        }

        public float Value { get; set; }
    }
}
