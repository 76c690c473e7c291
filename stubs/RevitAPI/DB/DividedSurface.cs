// Stand-in for the Revit API (Autodesk.Revit.DB.DividedSurface): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A face divided by a U and a V grid of lines.</summary>
  public class DividedSurface : Element
  {
    public SpacingRule USpacingRule { get; } = new SpacingRule();
    public SpacingRule VSpacingRule { get; } = new SpacingRule();
    public Reference HostReference { get; private set; }

    public static DividedSurface Create(Document document, Reference hostReference)
    {
      document.CheckModifiable();
      var surface = new DividedSurface { HostReference = hostReference };
      document.AddElement(surface);
      return surface;
    }
  }
}
