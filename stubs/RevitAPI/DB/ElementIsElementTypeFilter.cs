// Stand-in for the Revit API (Autodesk.Revit.DB.ElementIsElementTypeFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ElementIsElementTypeFilter : ElementQuickFilter
  {
    public ElementIsElementTypeFilter() : base(false) { }
    public ElementIsElementTypeFilter(bool inverted) : base(inverted) { }
    internal override bool Passes(Element element) => element is ElementType;
  }
}
