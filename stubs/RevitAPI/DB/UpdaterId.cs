// Stand-in for the Revit API (Autodesk.Revit.DB.UpdaterId): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class UpdaterId
  {
    public UpdaterId(AddInId addInId, Guid updaterGuid) { AddInId = addInId; Guid = updaterGuid; }
    public Guid GetGUID() => Guid;
    internal AddInId AddInId { get; }
    internal Guid Guid { get; }
  }
}
