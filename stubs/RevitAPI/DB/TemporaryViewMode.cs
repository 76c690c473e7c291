// Stand-in for the Revit API (Autodesk.Revit.DB.TemporaryViewMode): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
  public enum TemporaryViewMode
  {
    RevealHiddenElements,
    TemporaryHideIsolate,
    WorksharingDisplay,
    RevealConstraints,
    TemporaryViewProperties,
    PreviewFamilyVisibility
  }
}
