// Stand-in for the Revit API (Autodesk.Revit.DB.SetComparisonResult): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public enum SetComparisonResult
  {
    Disjoint = 2,
    Overlap = 4,
    Subset = 8,
    Superset = 16,
    Equal = 64,
    BothEmpty = 32,
    LeftEmpty = 1,
    RightEmpty = 128
  }
}
