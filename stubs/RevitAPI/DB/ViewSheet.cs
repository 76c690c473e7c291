// Stand-in for the Revit API (Autodesk.Revit.DB.ViewSheet): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A sheet: the viewports placed on it are the Viewport elements whose SheetId is this sheet.</summary>
  public class ViewSheet : View
  {
    public ISet<ElementId> GetAllViewports() =>
      new HashSet<ElementId>(Document?.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.Id) ?? Enumerable.Empty<ElementId>());
  }
}
