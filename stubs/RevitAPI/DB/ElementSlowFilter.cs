// Stand-in for the Revit API (Autodesk.Revit.DB.ElementSlowFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public abstract class ElementSlowFilter : ElementFilter
  {
    protected ElementSlowFilter(bool inverted = false) : base(inverted) { }
  }
}
