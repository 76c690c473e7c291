// Stand-in for the Revit API (Autodesk.Revit.DB.BoundingBoxIntersectsFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Passes the elements whose bounding box meets the outline (within the tolerance).</summary>
  public class BoundingBoxIntersectsFilter : ElementQuickFilter
  {
    private readonly Outline m_outline;
    private readonly double m_tolerance;
    public BoundingBoxIntersectsFilter(Outline outline) : this(outline, 0.0, false) { }
    public BoundingBoxIntersectsFilter(Outline outline, bool inverted) : this(outline, 0.0, inverted) { }
    public BoundingBoxIntersectsFilter(Outline outline, double tolerance) : this(outline, tolerance, false) { }
    public BoundingBoxIntersectsFilter(Outline outline, double tolerance, bool inverted) : base(inverted) { m_outline = outline; m_tolerance = tolerance; }
    internal override bool Passes(Element element)
    {
      BoundingBoxXYZ box = element.get_BoundingBox(null);
      if (box == null)
        return false;
      XYZ min = m_outline.MinimumPoint, max = m_outline.MaximumPoint;
      return box.Min.X <= max.X + m_tolerance && box.Max.X >= min.X - m_tolerance
        && box.Min.Y <= max.Y + m_tolerance && box.Max.Y >= min.Y - m_tolerance
        && box.Min.Z <= max.Z + m_tolerance && box.Max.Z >= min.Z - m_tolerance;
    }
  }
}
