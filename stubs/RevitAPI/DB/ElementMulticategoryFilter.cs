// Stand-in for the Revit API (Autodesk.Revit.DB.ElementMulticategoryFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ElementMulticategoryFilter : ElementQuickFilter
  {
    private readonly HashSet<int> m_categoryIds;
    public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) : this(categories, false) { }
    public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted) : base(inverted) { m_categoryIds = new HashSet<int>(categories.Select(c => (int)c)); }
    public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) : this(categoryIds, false) { }
    public ElementMulticategoryFilter(ICollection<ElementId> categoryIds, bool inverted) : base(inverted) { m_categoryIds = new HashSet<int>(categoryIds.Select(c => c.IntegerValue)); }
    internal override bool Passes(Element element) => element.Category != null && m_categoryIds.Contains(element.Category.Id.IntegerValue);
  }
}
