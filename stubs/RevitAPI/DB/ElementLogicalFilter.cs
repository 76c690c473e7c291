// Stand-in for the Revit API (Autodesk.Revit.DB.ElementLogicalFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public abstract class ElementLogicalFilter : ElementFilter
  {
    protected ElementLogicalFilter(IList<ElementFilter> filters) : base(false) { Filters = filters.ToList(); }
    internal List<ElementFilter> Filters { get; }
    public IList<ElementFilter> GetFilters() => Filters.ToList();
    public void AddFilter(ElementFilter filter) => Filters.Add(filter);
  }
}
