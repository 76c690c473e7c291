// Stand-in for the Revit API (Autodesk.Revit.DB.GridNode): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
  /// <summary>A node of a divided surface's grid: the indices of its U and V grid lines.</summary>
  public class GridNode
  {
    public int UIndex { get; set; }
    public int VIndex { get; set; }
  }
}
