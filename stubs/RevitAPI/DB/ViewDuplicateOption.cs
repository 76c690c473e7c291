// Stand-in for the Revit API (Autodesk.Revit.DB.ViewDuplicateOption): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
  public enum ViewDuplicateOption
  {
    Duplicate,
    WithDetailing,
    AsDependent
  }
}
