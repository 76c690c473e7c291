// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyTime): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyTime : AssetProperty
    {
        public AssetPropertyTime(string name, System.DateTime value)
            : base(name, AssetPropertyType.Time)
        {
            Value = value;
        }

        public System.DateTime Value { get; set; }
    }
}
