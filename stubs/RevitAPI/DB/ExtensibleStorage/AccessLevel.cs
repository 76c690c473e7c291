// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage.AccessLevel): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
  public enum AccessLevel
  {
    Public = 1,
    Vendor = 2,
    Application = 3
  }
}
