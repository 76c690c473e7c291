// Stand-in for the Revit API (Autodesk.Revit.DB.ViewPlan): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ViewPlan : View
  {
    public Level GenLevel { get; set; }
  }
}
