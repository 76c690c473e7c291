// Stand-in for the Revit API (Autodesk.Revit.DB.BasePoint): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>The project base point (IsShared false) or the survey point (IsShared true).</summary>
  public class BasePoint : Element
  {
    public bool IsShared { get; set; }
    public XYZ Position { get; set; } = XYZ.Zero;
  }
}
