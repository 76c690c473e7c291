// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.FieldDomainPointsByUV): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Analysis
{
  /// <summary>Domain points of a face primitive, as face parameters.</summary>
  public class FieldDomainPointsByUV : FieldDomainPoints
  {
    public FieldDomainPointsByUV(IList<UV> points) { Points = points.ToList(); }
    public IList<UV> Points { get; }
    public override int Count => Points.Count;
  }
}
