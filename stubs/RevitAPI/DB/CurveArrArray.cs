// Stand-in for the Revit API (Autodesk.Revit.DB.CurveArrArray): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class CurveArrArray : IEnumerable<CurveArray>
  {
    private readonly List<CurveArray> m_items = new List<CurveArray>();
    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    public CurveArray get_Item(int index) => m_items[index];
    [System.Runtime.CompilerServices.IndexerName("ItemOf")]
    public CurveArray this[int index] => m_items[index];
    public void Append(CurveArray item) => m_items.Add(item);
    public void Clear() => m_items.Clear();
    public IEnumerator<CurveArray> GetEnumerator() => m_items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }
}
