// Stand-in for the Revit API (Autodesk.Revit.DB.LogicalAndFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class LogicalAndFilter : ElementLogicalFilter
  {
    public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) : base(new List<ElementFilter> { filter1, filter2 }) { }
    public LogicalAndFilter(IList<ElementFilter> filters) : base(filters) { }
    internal override bool Passes(Element element) => Filters.All(f => f.PassesFilter(element));
  }
}
