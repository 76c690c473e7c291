// Stand-in for the Revit API (Autodesk.Revit.DB.ClosestPointsPairBetweenTwoCurves): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
  /// <summary>The nearest points of two curves, their parameters and their distance.</summary>
  public class ClosestPointsPairBetweenTwoCurves
  {
    public XYZ XYZPointOnFirstCurve { get; set; }
    public XYZ XYZPointOnSecondCurve { get; set; }
    public double ParameterOnFirstCurve { get; set; }
    public double ParameterOnSecondCurve { get; set; }
    public double Distance { get; set; }
  }
}
