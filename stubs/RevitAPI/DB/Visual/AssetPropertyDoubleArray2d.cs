// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray2d): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyDoubleArray2d : AssetProperty
    {
        public AssetPropertyDoubleArray2d(string name, DoubleArray value)
            : base(name, AssetPropertyType.DoubleArray2d)
        {
            Value = value;
        }

        public DoubleArray Value { get; set; }
    }
}
