// Stand-in for the Revit API (Autodesk.Revit.DB.BoundingBoxUV): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class BoundingBoxUV
  {
    public BoundingBoxUV() { }
    public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }
    public UV Min { get; set; } = UV.Zero;
    public UV Max { get; set; } = UV.Zero;
  }
}
