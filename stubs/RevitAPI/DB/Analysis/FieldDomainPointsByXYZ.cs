// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.FieldDomainPointsByXYZ): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Analysis
{
  public class FieldDomainPointsByXYZ : FieldDomainPoints
  {
    public FieldDomainPointsByXYZ(IList<XYZ> points) { Points = points.ToList(); }
    public IList<XYZ> Points { get; }
    public override int Count => Points.Count;
  }
}
