// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray4d): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyDoubleArray4d : AssetProperty
    {
        private readonly List<double> _values;

        public AssetPropertyDoubleArray4d(string name, IList<double> values)
            : base(name, AssetPropertyType.DoubleArray4d)
        {
            _values = new List<double>(values);
        }

        public IList<double> GetValueAsDoubles() => new List<double>(_values);
    }
}
