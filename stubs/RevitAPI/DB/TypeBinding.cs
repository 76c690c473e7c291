// Stand-in for the Revit API (Autodesk.Revit.DB.TypeBinding): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>The parameter is given to each element type of the categories.</summary>
  public class TypeBinding : ElementBinding
  {
    public TypeBinding() : base(new CategorySet()) { }
    public TypeBinding(CategorySet categories) : base(categories) { }
  }
}
