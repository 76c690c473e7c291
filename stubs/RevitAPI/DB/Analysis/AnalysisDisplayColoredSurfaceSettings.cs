// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayColoredSurfaceSettings): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Analysis
{
  public class AnalysisDisplayColoredSurfaceSettings
  {
    public bool ShowGridLines { get; set; }
    public bool ShowContourLines { get; set; }
    public Color GridColor { get; set; } = new Color(0, 0, 0);
    public int GridLineWeight { get; set; } = 1;
    public int Transparency { get; set; }
  }
}
