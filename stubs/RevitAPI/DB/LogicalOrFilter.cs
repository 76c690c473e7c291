// Stand-in for the Revit API (Autodesk.Revit.DB.LogicalOrFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class LogicalOrFilter : ElementLogicalFilter
  {
    public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : base(new List<ElementFilter> { filter1, filter2 }) { }
    public LogicalOrFilter(IList<ElementFilter> filters) : base(filters) { }
    internal override bool Passes(Element element) => Filters.Any(f => f.PassesFilter(element));
  }
}
