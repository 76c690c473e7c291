// Stand-in for the Revit API (Autodesk.Revit.DB.Settings): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class Settings
  {
    internal Settings(Document document) { Categories = new Categories(document); }
    public Categories Categories { get; }
  }
}
