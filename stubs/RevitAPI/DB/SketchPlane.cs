// Stand-in for the Revit API (Autodesk.Revit.DB.SketchPlane): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class SketchPlane : Element
  {
    private readonly Plane m_plane;
    private SketchPlane(Plane plane) { m_plane = plane; }
    public Plane GetPlane() => m_plane;

    public static SketchPlane Create(Document document, Plane plane)
    {
      document.CheckModifiable();
      var sketchPlane = new SketchPlane(plane);
      document.AddElement(sketchPlane);
      return sketchPlane;
    }
  }
}
