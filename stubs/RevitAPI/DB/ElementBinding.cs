// Stand-in for the Revit API (Autodesk.Revit.DB.ElementBinding): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Binds a parameter to the elements of a set of categories.</summary>
  public abstract class ElementBinding : Binding
  {
    protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
    public CategorySet Categories { get; set; }
  }
}
