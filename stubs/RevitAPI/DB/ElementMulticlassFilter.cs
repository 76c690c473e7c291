// Stand-in for the Revit API (Autodesk.Revit.DB.ElementMulticlassFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ElementMulticlassFilter : ElementQuickFilter
  {
    private readonly List<Type> m_types;
    public ElementMulticlassFilter(IList<Type> types) : this(types, false) { }
    public ElementMulticlassFilter(IList<Type> types, bool inverted) : base(inverted) { m_types = types.ToList(); }
    internal override bool Passes(Element element) => m_types.Any(t => t.IsInstanceOfType(element));
  }
}
