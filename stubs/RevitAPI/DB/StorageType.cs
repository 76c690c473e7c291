// Stand-in for the Revit API (Autodesk.Revit.DB.StorageType): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public enum StorageType
  {
    None,
    Integer,
    Double,
    String,
    ElementId
  }
}
