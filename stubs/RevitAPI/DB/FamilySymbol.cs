// Stand-in for the Revit API (Autodesk.Revit.DB.FamilySymbol): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A type of a family.</summary>
  public class FamilySymbol : ElementType
  {
    public Family Family { get; set; }
    public bool IsActive { get; private set; } = true;
    public void Activate() { IsActive = true; }
  }
}
