// Stand-in for the Revit API (Autodesk.Revit.DB.ElementType): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A type of elements (family symbol, wall type ...).</summary>
  public class ElementType : Element
  {
    public string FamilyName { get; set; } = "";

    /// <summary>The layers of a host type (wall, floor, roof); null for other types.</summary>
    public CompoundStructure CompoundStructure { get; set; }

    public CompoundStructure GetCompoundStructure() => CompoundStructure;
  }
}
