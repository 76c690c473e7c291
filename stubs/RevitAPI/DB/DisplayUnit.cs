// Stand-in for the Revit API (Autodesk.Revit.DB.DisplayUnit): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
  public enum DisplayUnit
  {
    IMPERIAL,
    METRIC
  }
}
