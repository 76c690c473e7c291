// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyDoubleMatrix44): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyDoubleMatrix44 : AssetProperty
    {
        public AssetPropertyDoubleMatrix44(string name, DoubleArray value)
            : base(name, AssetPropertyType.DoubleMatrix44)
        {
            Value = value;
        }

        public DoubleArray Value { get; set; }
    }
}
