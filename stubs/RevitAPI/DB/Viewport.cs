// Stand-in for the Revit API (Autodesk.Revit.DB.Viewport): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
  /// <summary>A view placed on a sheet.</summary>
  public class Viewport : Element
  {
    public ElementId SheetId { get; set; } = ElementId.InvalidElementId;
    public ElementId ViewId { get; set; } = ElementId.InvalidElementId;
  }
}
