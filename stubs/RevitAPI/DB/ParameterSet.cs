// Stand-in for the Revit API (Autodesk.Revit.DB.ParameterSet): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ParameterSet : IEnumerable<Parameter>
  {
    private readonly List<Parameter> m_items = new List<Parameter>();
    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    public bool Insert(Parameter item) { if (m_items.Contains(item)) return false; m_items.Add(item); return true; }
    public bool Contains(Parameter item) => m_items.Contains(item);
    public void Clear() => m_items.Clear();
    public IEnumerator<Parameter> GetEnumerator() => m_items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }
}
