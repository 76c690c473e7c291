// Stand-in for the Revit API (Autodesk.Revit.DB.ElementCategoryFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ElementCategoryFilter : ElementQuickFilter
  {
    private readonly ElementId m_categoryId;
    public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false) { }
    public ElementCategoryFilter(BuiltInCategory category, bool inverted) : this(new ElementId(category), inverted) { }
    public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }
    public ElementCategoryFilter(ElementId categoryId, bool inverted) : base(inverted) { m_categoryId = categoryId; }
    internal override bool Passes(Element element) => element.Category != null && element.Category.Id == m_categoryId;
  }
}
