// Stand-in for the Revit API (Autodesk.Revit.DB.BuiltInParameterGroup): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public enum BuiltInParameterGroup
  {
    INVALID = -1,
    PG_CONSTRAINTS = -5000000,
    PG_IDENTITY_DATA = -5000001,
    PG_STRUCTURAL = -5000002,
    PG_DATA = -5000003,
    PG_TEXT = -5000004,
    PG_GEOMETRY = -5000005
  }
}
