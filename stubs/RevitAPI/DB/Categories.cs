// Stand-in for the Revit API (Autodesk.Revit.DB.Categories): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>The categories of a document: one per built-in category, named after it.</summary>
  public class Categories : IEnumerable<Category>
  {
    /// <summary>
    /// Holds one category per built-in value, keyed by its integer and named by the enum name
    /// without OST_. Names such as StructuralFraming therefore lack the spaces and localisation of
    /// Revit's names.
    /// </summary>
    private readonly Dictionary<int, Category> m_items = new Dictionary<int, Category>();

    internal Categories(Document document)
    {
      foreach (BuiltInCategory builtIn in Enum.GetValues(typeof(BuiltInCategory)))
      {
        if (builtIn == BuiltInCategory.INVALID)
          continue;
        string name = builtIn.ToString().Substring("OST_".Length);
        CategoryType type = name.EndsWith("Analytical") || name.StartsWith("Analytical") || name.EndsWith("Loads") ? CategoryType.AnalyticalModel : CategoryType.Model;
        m_items[(int)builtIn] = new Category(new ElementId(builtIn), name, type) { Document = document };
      }
    }

    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    [System.Runtime.CompilerServices.IndexerName("ItemOf")]
    public Category this[BuiltInCategory categoryId] => get_Item(categoryId);
    [System.Runtime.CompilerServices.IndexerName("ItemOf")]
    public Category this[string name] => get_Item(name);
    public Category get_Item(BuiltInCategory categoryId) => m_items.TryGetValue((int)categoryId, out Category c) ? c : null;
    public Category get_Item(ElementId categoryId) => categoryId != null && m_items.TryGetValue(categoryId.IntegerValue, out Category c) ? c : null;
    public Category get_Item(string name) => m_items.Values.FirstOrDefault(c => c.Name == name);
    public bool Contains(string name) => get_Item(name) != null;

    private int m_nextSubcategoryId = -4000000;

    /// <summary>A new sub-category of the parent, with a new id.</summary>
    public Category NewSubcategory(Category parentCategory, string name)
    {
      if (parentCategory.SubCategories.Contains(name))
        throw new Autodesk.Revit.Exceptions.ArgumentException("The category already has a sub-category " + name + ".");
      // No open transaction is needed here, unlike Revit.
      var category = new Category(new ElementId(m_nextSubcategoryId--), name, parentCategory.CategoryType) { Parent = parentCategory, Document = parentCategory.Document };
      parentCategory.SubCategories.Insert(name, category);
      return category;
    }

    public IEnumerator<Category> GetEnumerator() => m_items.Values.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
