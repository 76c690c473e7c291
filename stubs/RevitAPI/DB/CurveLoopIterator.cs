// Stand-in for the Revit API (Autodesk.Revit.DB.CurveLoopIterator): not Revit's code, written from the add-ins' calls.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
  /// <summary>Walks the curves of a curve loop in order.</summary>
  public class CurveLoopIterator : IEnumerator<Curve>
  {
    private readonly IList<Curve> _curves;
    private int _index = -1;

    internal CurveLoopIterator(IList<Curve> curves) { _curves = curves; }

    public Curve Current => _curves[_index];
    object IEnumerator.Current => Current;
    public bool MoveNext() => ++_index < _curves.Count;
    public void Reset() => _index = -1;
    public void Dispose() { }
  }
}
