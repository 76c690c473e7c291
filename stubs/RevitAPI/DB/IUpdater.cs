// Stand-in for the Revit API (Autodesk.Revit.DB.IUpdater): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public interface IUpdater
  {
    void Execute(UpdaterData data);
    string GetAdditionalInformation();
    ChangePriority GetChangePriority();
    UpdaterId GetUpdaterId();
    string GetUpdaterName();
  }
}
