// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.FieldDomainPointsByParameter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Analysis
{
  /// <summary>Domain points of a curve primitive, as curve parameters.</summary>
  public class FieldDomainPointsByParameter : FieldDomainPoints
  {
    public FieldDomainPointsByParameter(IList<double> parameters) { Parameters = parameters.ToList(); }
    public IList<double> Parameters { get; }
    public override int Count => Parameters.Count;
  }
}
