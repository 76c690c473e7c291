// Stand-in for the Revit API (Autodesk.Revit.DB.ProjectInfo): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ProjectInfo : Element
  {
    public string Address { get; set; } = "";
    public string Number { get; set; } = "";
    public string Status { get; set; } = "";
  }
}
