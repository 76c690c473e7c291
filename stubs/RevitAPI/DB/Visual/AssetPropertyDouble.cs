// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyDouble): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyDouble : AssetProperty
    {
        public AssetPropertyDouble(string name, double value)
            : base(name, AssetPropertyType.Double)
        {
            Value = value;
        }

        public double Value { get; set; }
    }
}
