// Stand-in for the Revit API (Autodesk.Revit.DB.FillPattern): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FillPattern
  {
    public FillPattern(string name, bool isSolidFill) { Name = name; IsSolidFill = isSolidFill; }
    public string Name { get; set; }
    public bool IsSolidFill { get; }
  }
}
