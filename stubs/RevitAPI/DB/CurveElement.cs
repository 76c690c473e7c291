// Stand-in for the Revit API (Autodesk.Revit.DB.CurveElement): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>An element made of one curve on a sketch plane.</summary>
  public class CurveElement : Element
  {
    protected CurveElement(Curve curve, SketchPlane sketchPlane)
    {
      GeometryCurve = curve;
      if (curve != null)
        curve.Owner = this;
      SketchPlane = sketchPlane;
      Location = new LocationCurve(curve);
    }

    public Curve GeometryCurve { get; set; }
    public SketchPlane SketchPlane { get; set; }
    public Element LineStyle { get; set; }
  }
}
