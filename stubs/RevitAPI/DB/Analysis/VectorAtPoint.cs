// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.VectorAtPoint): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Analysis
{
  /// <summary>The vectors at one domain point (one per measurement).</summary>
  public class VectorAtPoint : ValueAtPointBase
  {
    public VectorAtPoint(IList<XYZ> vectors) { Vectors = vectors.ToList(); }
    public IList<XYZ> Vectors { get; }
  }
}
