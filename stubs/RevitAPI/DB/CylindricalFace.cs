// Stand-in for the Revit API (Autodesk.Revit.DB.CylindricalFace): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class CylindricalFace : Face
  {
    public XYZ Origin { get; set; } = XYZ.Zero;
    public XYZ Axis { get; set; } = XYZ.BasisZ;
  }
}
