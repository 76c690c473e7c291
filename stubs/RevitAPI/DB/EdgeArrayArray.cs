// Stand-in for the Revit API (Autodesk.Revit.DB.EdgeArrayArray): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class EdgeArrayArray : IEnumerable<EdgeArray>
  {
    private readonly List<EdgeArray> m_items = new List<EdgeArray>();
    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    public EdgeArray get_Item(int index) => m_items[index];
    [System.Runtime.CompilerServices.IndexerName("ItemOf")]
    public EdgeArray this[int index] => m_items[index];
    public void Append(EdgeArray item) => m_items.Add(item);
    public IEnumerator<EdgeArray> GetEnumerator() => m_items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }
}
