// Stand-in for the Revit API (Autodesk.Revit.DB.ReferenceArray): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>An ordered list of references.</summary>
    public class ReferenceArray
    {
        private readonly List<Reference> _items = new List<Reference>();

        public void Append(Reference reference) => _items.Add(reference);

        public int Size => _items.Count;

        public Reference get_Item(int index) => _items[index];
    }
}
