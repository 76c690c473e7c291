// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.FieldValues): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Analysis
{
  public class FieldValues
  {
    public FieldValues(IList<ValueAtPoint> values) { Values = values.ToList(); }
    public IList<ValueAtPoint> Values { get; }
  }
}
