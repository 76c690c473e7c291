// Stand-in for the Revit API (Autodesk.Revit.DB.ModelCurve): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ModelCurve : CurveElement
  {
    public ModelCurve(Curve curve, SketchPlane sketchPlane) : base(curve, sketchPlane) { }
  }
}
