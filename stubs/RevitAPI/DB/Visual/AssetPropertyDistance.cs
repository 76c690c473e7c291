// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyDistance): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyDistance : AssetProperty
    {
        public AssetPropertyDistance(string name, double value)
            : base(name, AssetPropertyType.Distance)
        {
            Value = value;
        }

        public double Value { get; set; }
    }
}
