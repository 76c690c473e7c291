// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayColorEntry): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Analysis
{
  /// <summary>A colour of a colour scale, optionally bound to a value.</summary>
  public class AnalysisDisplayColorEntry
  {
    public AnalysisDisplayColorEntry(Color color) { Color = color; }
    public AnalysisDisplayColorEntry(Color color, double value) { Color = color; Value = value; HasValue = true; }
    public Color Color { get; set; }
    public double Value { get; private set; }
    public bool HasValue { get; private set; }
    public void SetValue(double value) { Value = value; HasValue = true; }
  }
}
