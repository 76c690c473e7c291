namespace BrareRio.Revit.VisualizationFramework
{
  /// <summary>The support conditions an analytical curve is shown with, one display style each.</summary>
  public enum HingeCondition
  {
    Rigid,
    Hinged,
    Bearing
  }
}
