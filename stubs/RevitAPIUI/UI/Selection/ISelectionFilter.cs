// Stand-in for the Revit API (Autodesk.Revit.UI.Selection.ISelectionFilter): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
  public interface ISelectionFilter
  {
    bool AllowElement(Element elem);
    bool AllowReference(Reference reference, XYZ position);
  }
}
