// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayDiagramSettings): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Analysis
{
  public class AnalysisDisplayDiagramSettings
  {
    public Color OutlineColor { get; set; } = new Color(0, 0, 0);
    public int Transparency { get; set; }
  }
}
