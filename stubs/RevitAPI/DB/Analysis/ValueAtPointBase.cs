// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.ValueAtPointBase): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Analysis
{
  /// <summary>A domain point's data with display flags (which points get a text label).</summary>
  public abstract class ValueAtPointBase
  {
    public int Flags { get; private set; }
    public void SetFlags(int flags) { Flags = flags; }
  }
}
