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

    /// <summary>How the surface is placed: detected from the geometry or projected to ProjectionZ.</summary>
    public AnalyticalAlignmentMethod AlignmentMethod { get; set; } = AnalyticalAlignmentMethod.AutoDetect;
    public SurfaceElementProjectionZ ProjectionZ { get; set; } = SurfaceElementProjectionZ.Center;

    /// <summary>True when all loops lie in one plane.</summary>
    public bool IsPlanar()
    {
      Plane first = null;
      foreach (CurveLoop loop in Loops)
      {
        Plane plane;
        try { plane = loop.GetPlane(); }
        catch (Autodesk.Revit.Exceptions.InvalidOperationException) { return false; }
        if (first == null) { first = plane; continue; }
        if (!plane.Normal.CrossProduct(first.Normal).IsZeroLength() || System.Math.Abs((plane.Origin - first.Origin).DotProduct(first.Normal)) > 1.0e-6) return false;
      }
      return true;
    }
  }
}
