// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.SurfaceElementProjectionZ): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
  /// <summary>Where an analytical surface lies across the physical element's thickness.</summary>
  public enum SurfaceElementProjectionZ
  {
    Center,
    Top,
    Bottom
  }
}
