// Stand-in for the Revit API (Autodesk.Revit.DB.BeamSystem): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A system of beams laid out in a sketched profile.</summary>
  public class BeamSystem : Element
  {
    public CurveArray Profile { get; set; } = new CurveArray();
    public ICollection<ElementId> GetBeamIds() => new List<ElementId>();
  }
}
