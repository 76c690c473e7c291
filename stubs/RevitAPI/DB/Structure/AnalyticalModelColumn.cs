// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalModelColumn): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Structure
{
  public class AnalyticalModelColumn : AnalyticalModel
  {
    public AnalyticalModelColumn(ElementId elementId) : base(elementId) { }
  }
}
