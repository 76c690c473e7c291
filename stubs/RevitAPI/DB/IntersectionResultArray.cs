// Stand-in for the Revit API (Autodesk.Revit.DB.IntersectionResultArray): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class IntersectionResultArray : IEnumerable<IntersectionResult>
  {
    private readonly List<IntersectionResult> m_items = new List<IntersectionResult>();
    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    public IntersectionResult get_Item(int index) => m_items[index];
    [System.Runtime.CompilerServices.IndexerName("ItemOf")]
    public IntersectionResult this[int index] => m_items[index];
    public void Append(IntersectionResult item) => m_items.Add(item);
    public IEnumerator<IntersectionResult> GetEnumerator() => m_items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }
}
