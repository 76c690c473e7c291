// Stand-in for the Revit API (Autodesk.Revit.DB.CategoryNameMap): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Categories by name (the sub-categories of a category).</summary>
  public class CategoryNameMap : IEnumerable<Category>
  {
    /// <summary>
    /// Keeps categories by exact name; Insert returns false for a name already present and leaves
    /// its entry.
    /// </summary>
    private readonly Dictionary<string, Category> m_items = new Dictionary<string, Category>();
    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    public bool Contains(string key) => m_items.ContainsKey(key);
    [System.Runtime.CompilerServices.IndexerName("ItemOf")]
    public Category this[string key] => get_Item(key);
    public Category get_Item(string key) => m_items.TryGetValue(key, out Category c) ? c : null;
    public bool Insert(string key, Category item) { if (m_items.ContainsKey(key)) return false; m_items[key] = item; return true; }
    internal bool Remove(string key) => m_items.Remove(key);
    public IEnumerator<Category> GetEnumerator() => m_items.Values.GetEnumerator();
    public CategoryNameMapIterator ForwardIterator() => new CategoryNameMapIterator(m_items.Values);
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
