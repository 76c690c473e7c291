// Stand-in for the Revit API (Autodesk.Revit.UI.Selection.ObjectType): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.UI.Selection
{
  public enum ObjectType
  {
    Nothing,
    Element,
    PointOnElement,
    Edge,
    Face,
    LinkedElement,
    Subelement
  }
}
