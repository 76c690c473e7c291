// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyInteger): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyInteger : AssetProperty
    {
        public AssetPropertyInteger(string name, int value)
            : base(name, AssetPropertyType.Integer)
        {
            Value = value;
        }

        public int Value { get; set; }
    }
}
