// Stand-in for the Revit API (Autodesk.Revit.DB.AnalyticalLoopType): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public enum AnalyticalLoopType
  {
    All,
    External,
    Internal,
    Openings,
    Boundary
  }
}
