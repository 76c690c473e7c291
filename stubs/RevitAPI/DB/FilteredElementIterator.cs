// Stand-in for the Revit API (Autodesk.Revit.DB.FilteredElementIterator): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FilteredElementIterator : IEnumerator<Element>
  {
    private readonly IList<Element> m_items;
    private int m_index = -1;
    internal FilteredElementIterator(IList<Element> items) { m_items = items; }
    public Element Current => m_items[m_index];
    object System.Collections.IEnumerator.Current => Current;
    public bool MoveNext() => ++m_index < m_items.Count;
    public void Reset() => m_index = -1;
    public void Dispose() { }
  }
}
