// Stand-in for the Revit API (Autodesk.Revit.DB.DefinitionBindingMapIterator): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class DefinitionBindingMapIterator
  {
    private readonly List<KeyValuePair<Definition, Binding>> m_items;
    private int m_index = -1;

    internal DefinitionBindingMapIterator(IEnumerable<KeyValuePair<Definition, Binding>> items) { m_items = items.ToList(); }

    public bool MoveNext() => ++m_index < m_items.Count;
    public void Reset() => m_index = -1;
    public Definition Key => m_items[m_index].Key;
    public object Current => m_items[m_index].Value;
  }
}
