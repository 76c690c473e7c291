// Stand-in for the Revit API (Autodesk.Revit.DB.FilteredElementCollector): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Finds the elements of a document (or of a view, or of a set of ids) that pass its filters.</summary>
  public class FilteredElementCollector : IEnumerable<Element>
  {
    private readonly Document m_document;
    private readonly HashSet<int> m_ids;
    private readonly List<Func<Element, bool>> m_filters = new List<Func<Element, bool>>();

    public FilteredElementCollector(Document document)
    {
      m_document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
    }

    /// <summary>The elements shown in the view: elements (not types) that are not hidden there.</summary>
    public FilteredElementCollector(Document document, ElementId viewId) : this(document)
    {
      View view = document.GetElement(viewId) as View;
      if (view == null)
        throw new Autodesk.Revit.Exceptions.ArgumentException("viewId is not a view.");
      m_filters.Add(e => !(e is ElementType) && !(e is View) && view.ShowsElement(e));
    }

    public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) : this(document)
    {
      m_ids = new HashSet<int>(elementIds.Select(i => i.IntegerValue));
    }

    private FilteredElementCollector add(Func<Element, bool> filter)
    {
      m_filters.Add(filter);
      return this;
    }

    public FilteredElementCollector OfClass(Type type) => add(e => type.IsInstanceOfType(e));
    public FilteredElementCollector OfCategory(BuiltInCategory category) => OfCategoryId(new ElementId(category));
    public FilteredElementCollector OfCategoryId(ElementId categoryId) => add(e => e.Category != null && e.Category.Id == categoryId);
    public FilteredElementCollector WhereElementIsNotElementType() => add(e => !(e is ElementType));
    public FilteredElementCollector WhereElementIsElementType() => add(e => e is ElementType);
    public FilteredElementCollector WherePasses(ElementFilter filter) => add(filter.PassesFilter);
    public FilteredElementCollector Excluding(ICollection<ElementId> idsToExclude)
    {
      var ids = new HashSet<int>(idsToExclude.Select(i => i.IntegerValue));
      return add(e => !ids.Contains(e.Id.IntegerValue));
    }
    public FilteredElementCollector UnionWith(FilteredElementCollector other)
    {
      var mine = new List<Func<Element, bool>>(m_filters);
      m_filters.Clear();
      return add(e => mine.All(f => f(e)) || other.passes(e));
    }

    private bool passes(Element e) => (m_ids == null || m_ids.Contains(e.Id.IntegerValue)) && m_filters.All(f => f(e));

    /// <summary>
    /// With no filter applied, this stub yields every element of the document, unlike Revit, whose
    /// collector throws an InvalidOperationException when its elements are read before any filter
    /// is applied.
    /// </summary>
    private IEnumerable<Element> elements() => m_document.Elements.Where(passes).OrderBy(e => e.Id.IntegerValue).ToList();

    public IList<Element> ToElements() => elements().ToList();
    public ICollection<ElementId> ToElementIds() => elements().Select(e => e.Id).ToList();
    public int GetElementCount() => elements().Count();
    public FilteredElementIterator GetElementIterator() => new FilteredElementIterator(elements().ToList());
    public IEnumerator<Element> GetEnumerator() => elements().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
