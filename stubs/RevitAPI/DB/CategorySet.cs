// Stand-in for the Revit API (Autodesk.Revit.DB.CategorySet): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class CategorySet : IEnumerable<Category>
  {
    private readonly List<Category> m_items = new List<Category>();
    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    public bool Insert(Category item) { if (item == null || Contains(item)) return false; m_items.Add(item); return true; }
    public bool Erase(Category item) => m_items.RemoveAll(c => c.Id == item.Id) > 0;
    public bool Contains(Category item) => item != null && m_items.Any(c => c.Id == item.Id);
    public void Clear() => m_items.Clear();
    public IEnumerator<Category> GetEnumerator() => m_items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }
}
