// Stand-in for the Revit API (Autodesk.Revit.DB.ElementClassFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ElementClassFilter : ElementQuickFilter
  {
    private readonly Type m_type;
    public ElementClassFilter(Type type) : this(type, false) { }
    public ElementClassFilter(Type type, bool inverted) : base(inverted) { m_type = type; }
    internal override bool Passes(Element element) => m_type.IsInstanceOfType(element);
  }
}
