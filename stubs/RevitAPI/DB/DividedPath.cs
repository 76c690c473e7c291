// Stand-in for the Revit API (Autodesk.Revit.DB.DividedPath): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Points dividing a chain of curves.</summary>
  public class DividedPath : Element
  {
    public SpacingRuleLayout SpacingRuleLayout { get; set; } = SpacingRuleLayout.FixedDistance;
    public double MaximumDistance { get; set; }
    public IList<Reference> References { get; private set; } = new List<Reference>();

    public static bool IsCurveReferenceValid(Document document, Reference reference) => reference != null && document.GetElement(reference.ElementId) != null;

    public static DividedPath Create(Document document, IList<Reference> curveReferences)
    {
      document.CheckModifiable();
      var path = new DividedPath { References = curveReferences.ToList() };
      document.AddElement(path);
      return path;
    }
  }
}
