// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayColorSettings): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Analysis
{
  public class AnalysisDisplayColorSettings
  {
    public AnalysisDisplayStyleColorSettingsType ColorSettingsType { get; set; } = AnalysisDisplayStyleColorSettingsType.GradientColor;
    public Color MinColor { get; set; } = new Color(0, 0, 255);
    public Color MaxColor { get; set; } = new Color(255, 0, 0);
    private System.Collections.Generic.IList<AnalysisDisplayColorEntry> m_intermediateColors = new System.Collections.Generic.List<AnalysisDisplayColorEntry>();
    public System.Collections.Generic.IList<AnalysisDisplayColorEntry> GetIntermediateColors() => new System.Collections.Generic.List<AnalysisDisplayColorEntry>(m_intermediateColors);
    public void SetIntermediateColors(System.Collections.Generic.IList<AnalysisDisplayColorEntry> colors) { m_intermediateColors = new System.Collections.Generic.List<AnalysisDisplayColorEntry>(colors); }
  }
}
