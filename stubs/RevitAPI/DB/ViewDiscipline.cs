// Stand-in for the Revit API (Autodesk.Revit.DB.ViewDiscipline): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
  public enum ViewDiscipline
  {
    Architectural = 1,
    Structural = 2,
    Mechanical = 4,
    Electrical = 8,
    Plumbing = 16,
    Coordination = 4095
  }
}
