// Stand-in for the Revit API (Autodesk.Revit.DB.CurveArray): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class CurveArray : IEnumerable<Curve>
  {
    private readonly List<Curve> m_items = new List<Curve>();
    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    public Curve get_Item(int index) => m_items[index];
    [System.Runtime.CompilerServices.IndexerName("ItemOf")]
    public Curve this[int index] => m_items[index];
    public void Append(Curve item) => m_items.Add(item);
    public void Insert(Curve item, int index) => m_items.Insert(index, item);
    public void Clear() => m_items.Clear();
    public IEnumerator<Curve> GetEnumerator() => m_items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }
}
