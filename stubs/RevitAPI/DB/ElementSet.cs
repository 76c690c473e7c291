// Stand-in for the Revit API (Autodesk.Revit.DB.ElementSet): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// This stub is an IEnumerable&lt;Element&gt;, so LINQ works on it directly, while Revit's
  /// ElementSet is only a non-generic IEnumerable and needs Cast&lt;Element&gt;() first.
  /// </summary>
  public class ElementSet : IEnumerable<Element>
  {
    private readonly List<Element> m_items = new List<Element>();
    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    public bool Insert(Element item) { if (m_items.Contains(item)) return false; m_items.Add(item); return true; }
    public bool Erase(Element item) => m_items.Remove(item);
    public bool Contains(Element item) => m_items.Contains(item);
    public void Clear() => m_items.Clear();
    public IEnumerator<Element> GetEnumerator() => m_items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }
}
