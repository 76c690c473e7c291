// Stand-in for the Revit API (Autodesk.Revit.DB.IntersectionResult): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A point found by a projection or intersection, with its parameters.</summary>
  public class IntersectionResult
  {
    public XYZ XYZPoint { get; set; }
    public UV UVPoint { get; set; }
    public double Parameter { get; set; }
    public double Distance { get; set; }
  }
}
