// Stand-in for the Revit API (Autodesk.Revit.DB.DocumentSet): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class DocumentSet : IEnumerable<Document>
  {
    private readonly List<Document> m_items = new List<Document>();
    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    public bool Insert(Document item) { if (m_items.Contains(item)) return false; m_items.Add(item); return true; }
    public bool Contains(Document item) => m_items.Contains(item);
    public IEnumerator<Document> GetEnumerator() => m_items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }
}
