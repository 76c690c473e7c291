// Stand-in for the Revit API (Autodesk.Revit.DB.DividedSurface): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A face divided by a U and a V grid of lines.</summary>
  public class DividedSurface : Element
  {
    public SpacingRule USpacingRule { get; } = new SpacingRule();
    public SpacingRule VSpacingRule { get; } = new SpacingRule();
    public Reference HostReference { get; private set; }

    /// <summary>The number of U grid lines: they span the host face's U range evenly, its borders included.</summary>
    public int NumberOfUGridlines => gridlines(USpacingRule, span(true));
    public int NumberOfVGridlines => gridlines(VSpacingRule, span(false));

    /// <summary>The face parameters of a grid node.</summary>
    public UV GetGridNodeUV(GridNode node)
    {
      BoundingBoxUV box = (HostReference?.GeometryObject as Face)?.GetBoundingBox() ?? new BoundingBoxUV();
      double u = NumberOfUGridlines > 1 ? box.Min.U + node.UIndex * (box.Max.U - box.Min.U) / (NumberOfUGridlines - 1) : box.Min.U;
      double v = NumberOfVGridlines > 1 ? box.Min.V + node.VIndex * (box.Max.V - box.Min.V) / (NumberOfVGridlines - 1) : box.Min.V;
      return new UV(u, v);
    }

    private double span(bool u)
    {
      BoundingBoxUV box = (HostReference?.GeometryObject as Face)?.GetBoundingBox() ?? new BoundingBoxUV();
      return u ? box.Max.U - box.Min.U : box.Max.V - box.Min.V;
    }

    private static int gridlines(SpacingRule rule, double span)
    {
      switch (rule.Layout)
      {
        case SpacingRuleLayout.None: return 0;
        case SpacingRuleLayout.FixedNumber: return rule.Number + 1;
        default: return rule.Distance > 0.0 ? (int)System.Math.Ceiling(span / rule.Distance - 1.0e-9) + 1 : 0;
      }
    }

    public static DividedSurface Create(Document document, Reference hostReference)
    {
      document.CheckModifiable();
      var surface = new DividedSurface { HostReference = hostReference };
      document.AddElement(surface);
      return surface;
    }
  }
}
