// Stand-in for the Revit API (Autodesk.Revit.DB.Family): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A loaded family: its types are the FamilySymbols whose Family it is.</summary>
  public class Family : Element
  {
    public bool IsEditable { get; set; } = true;
    public bool IsInPlace { get; set; }

    public ISet<ElementId> GetFamilySymbolIds() =>
      new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
  }
}
