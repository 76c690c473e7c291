// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray3d): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Visual
{
    public class AssetPropertyDoubleArray3d : AssetProperty
    {
        private readonly List<double> _values;

        public AssetPropertyDoubleArray3d(string name, IList<double> values)
            : base(name, AssetPropertyType.DoubleArray3d)
        {
            _values = new List<double>(values);
        }

        public IList<double> GetValueAsDoubles() => new List<double>(_values);
    }
}
