// Stand-in for the Revit API (Autodesk.Revit.DB.EdgeArray): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class EdgeArray : IEnumerable<Edge>
  {
    private readonly List<Edge> m_items = new List<Edge>();
    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    public Edge get_Item(int index) => m_items[index];
    [System.Runtime.CompilerServices.IndexerName("ItemOf")]
    public Edge this[int index] => m_items[index];
    public void Append(Edge item) => m_items.Add(item);
    public void Clear() => m_items.Clear();
    public IEnumerator<Edge> GetEnumerator() => m_items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }
}
