// Stand-in for the Revit API (Autodesk.Revit.DB.ExclusionFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Passes every element but the given ones.</summary>
  public class ExclusionFilter : ElementQuickFilter
  {
    private readonly HashSet<int> m_ids;
    public ExclusionFilter(ICollection<ElementId> idsToExclude) : base(false) { m_ids = new HashSet<int>(idsToExclude.Select(i => i.IntegerValue)); }
    internal override bool Passes(Element element) => !m_ids.Contains(element.Id.IntegerValue);
  }
}
