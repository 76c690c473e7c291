// Stand-in for the Revit API (Autodesk.Revit.DB.FillPatternElement): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FillPatternElement : Element
  {
    public FillPatternElement(FillPattern fillPattern) { m_fillPattern = fillPattern; Name = fillPattern.Name; }
    private FillPattern m_fillPattern;
    public FillPattern GetFillPattern() => m_fillPattern;
  }
}
