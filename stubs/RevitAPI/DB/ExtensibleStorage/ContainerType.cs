// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage.ContainerType): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
  public enum ContainerType
  {
    Simple,
    Array,
    Map
  }
}
