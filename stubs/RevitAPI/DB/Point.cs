// Stand-in for the Revit API (Autodesk.Revit.DB.Point): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class Point : GeometryObject
  {
    private Point(XYZ coord) { Coord = coord; }
    public XYZ Coord { get; }
    public static Point Create(XYZ coord) => new Point(coord);
  }
}
