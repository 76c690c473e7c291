// Stand-in for the Revit API (Autodesk.Revit.DB.InstanceBinding): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>The parameter is given to each element (not element type) of the categories.</summary>
  public class InstanceBinding : ElementBinding
  {
    public InstanceBinding() : base(new CategorySet()) { }
    public InstanceBinding(CategorySet categories) : base(categories) { }
  }
}
