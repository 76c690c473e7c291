// Stand-in for the Revit API (Autodesk.Revit.DB.LinePatternElement): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class LinePatternElement : Element
  {
    public static LinePatternElement GetLinePatternElementByName(Document document, string name) =>
      document.Elements.OfType<LinePatternElement>().FirstOrDefault(e => e.Name == name);
  }
}
