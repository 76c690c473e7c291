// Stand-in for the Revit API (Autodesk.Revit.DB.Floor): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class Floor : Element
  {
    public ElementType FloorType { get; set; }

    /// <summary>The angle [rad] of the span direction to the project's x axis.</summary>
    public double SpanDirectionAngle { get; set; }

    public SlabShapeEditor SlabShapeEditor { get; } = new SlabShapeEditor();
  }
}
