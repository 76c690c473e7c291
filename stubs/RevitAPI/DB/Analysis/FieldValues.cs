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
    /// <summary>Scalar values with the direction they act in (for diagrams).</summary>
    public FieldValues(IList<ValueAtPoint> values, XYZ direction) : this(values) { Direction = direction; }
    /// <summary>Vector values; Values then holds each point's vector lengths.</summary>
    public FieldValues(IList<VectorAtPoint> vectors)
    {
      Vectors = vectors.ToList();
      Values = Vectors.Select(v => new ValueAtPoint(v.Vectors.Select(x => x.GetLength()).ToList())).ToList();
    }
    public XYZ Direction { get; }
    public IList<VectorAtPoint> Vectors { get; }
  }
}
