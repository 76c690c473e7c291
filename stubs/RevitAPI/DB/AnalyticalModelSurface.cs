// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalModelSurface): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
  /// <summary>The analytical model of a wall, floor or foundation: outer loops of curves.</summary>
  public class AnalyticalModelSurface : Structure.AnalyticalModel
  {
    public AnalyticalModelSurface(ElementId elementId) : base(elementId) { }
    public IList<CurveLoop> Loops { get; } = new List<CurveLoop>();
    private bool m_enabled = true;
    public bool IsEnabled() => m_enabled;
    public void Enable(bool enable) => m_enabled = enable;
    public IList<CurveLoop> GetLoops(AnalyticalLoopType loopType) => Loops.ToList();
  }
}
