// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayColorEntry): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Analysis
{
  /// <summary>A colour of a colour scale, optionally bound to a value.</summary>
  public class AnalysisDisplayColorEntry
  {
    public AnalysisDisplayColorEntry(Color color) { Color = color; }
    public AnalysisDisplayColorEntry(Color color, double value) { Color = color; Value = value; m_hasValue = true; }
    public Color Color { get; set; }
    public double Value { get; private set; }
    private bool m_hasValue;
    public bool HasValue() => m_hasValue;
    public void SetValue(double value) { Value = value; m_hasValue = true; }
  }
}
