// Stand-in for the Revit API (Autodesk.Revit.DB.CategoryNameMapIterator): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>Walks the categories of a category map: MoveNext, then Current.</summary>
    public class CategoryNameMapIterator
    {
        private readonly IEnumerator<Category> m_enumerator;

        internal CategoryNameMapIterator(IEnumerable<Category> categories)
        {
            m_enumerator = categories.GetEnumerator();
        }

        public bool MoveNext() => m_enumerator.MoveNext();

        public object Current => m_enumerator.Current;
    }
}
