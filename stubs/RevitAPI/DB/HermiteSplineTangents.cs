// Stand-in for the Revit API (Autodesk.Revit.DB.HermiteSplineTangents): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class HermiteSplineTangents
  {
    public XYZ StartTangent { get; set; }
    public XYZ EndTangent { get; set; }
  }
}
