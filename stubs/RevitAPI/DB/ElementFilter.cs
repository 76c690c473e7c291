// Stand-in for the Revit API (Autodesk.Revit.DB.ElementFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A test on elements; FilteredElementCollector keeps the elements that pass.</summary>
  public abstract class ElementFilter
  {
    protected ElementFilter(bool inverted = false) { Inverted = inverted; }

    public bool Inverted { get; }

    public bool PassesFilter(Element element) => element != null && Passes(element) != Inverted;

    public bool PassesFilter(Document document, ElementId id) => PassesFilter(document.GetElement(id));

    /// <summary>The test before inversion.</summary>
    internal abstract bool Passes(Element element);
  }
}
