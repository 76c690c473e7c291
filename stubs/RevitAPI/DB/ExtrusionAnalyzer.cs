// Stand-in for the Revit API (Autodesk.Revit.DB.ExtrusionAnalyzer): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Finds the base face of a solid extruded along a direction.</summary>
  public class ExtrusionAnalyzer
  {
    private readonly Face m_base;

    private ExtrusionAnalyzer(Face baseFace) { m_base = baseFace; }

    /// <summary>The planar face of the solid that faces against the direction is the extrusion's base.</summary>
    public static ExtrusionAnalyzer Create(Solid solid, Plane plane, XYZ direction)
    {
      XYZ d = direction.Normalize();
      PlanarFace baseFace = solid.Faces.OfType<PlanarFace>().OrderBy(f => f.FaceNormal.DotProduct(d)).FirstOrDefault();
      if (baseFace == null || baseFace.FaceNormal.DotProduct(d) > -1.0 + 1.0e-6)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The solid is not an extrusion along the direction.");
      return new ExtrusionAnalyzer(baseFace);
    }

    public Face GetExtrusionBase() => m_base;
  }
}
