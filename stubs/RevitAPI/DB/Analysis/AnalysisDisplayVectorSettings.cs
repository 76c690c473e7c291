// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayVectorSettings): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Analysis
{
  public class AnalysisDisplayVectorSettings
  {
    public AnalysisDisplayStyleVectorTextType TextType { get; set; }
    public AnalysisDisplayStyleVectorPosition VectorPosition { get; set; }
    public AnalysisDisplayStyleVectorOrientation VectorOrientation { get; set; }
    public AnalysisDisplayStyleVectorArrowheadScale ArrowheadScale { get; set; }
    public int ArrowLineWeight { get; set; } = 1;
    public bool Rounding { get; set; }
  }
}
