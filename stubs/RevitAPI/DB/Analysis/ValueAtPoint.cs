// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.ValueAtPoint): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Analysis
{
  /// <summary>The measurements at one domain point.</summary>
  public class ValueAtPoint : ValueAtPointBase
  {
    public ValueAtPoint(IList<double> values) { Values = values.ToList(); }
    public IList<double> Values { get; }
    public IList<double> GetValues() => Values.ToList();
  }
}
