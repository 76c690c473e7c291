// Stand-in for the Revit API (Autodesk.Revit.DB.DoubleArray): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A list of doubles.</summary>
    public class DoubleArray
    {
        private readonly List<double> _values = new List<double>();

        public int Size => _values.Count;

        public double get_Item(int index) => _values[index];

        [System.Runtime.CompilerServices.IndexerName("ItemOf")]
        public double this[int index] => _values[index];

        public void Append(double value) => _values.Add(value);

        public IEnumerator<double> GetEnumerator() => _values.GetEnumerator();
    }
}
