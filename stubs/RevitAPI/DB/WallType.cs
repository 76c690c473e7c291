// Stand-in for the Revit API (Autodesk.Revit.DB.WallType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
  /// <summary>The type of a wall.</summary>
  public class WallType : ElementType
  {
  }
}
