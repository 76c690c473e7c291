// Stand-in for the Revit API (Autodesk.Revit.DB.ParameterValueProvider): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Gives a filter rule the value of a parameter of an element.</summary>
  public class ParameterValueProvider
  {
    public ParameterValueProvider(ElementId parameter) { Parameter = parameter; }
    public ElementId Parameter { get; set; }

    internal Parameter GetParameter(Element element)
    {
      int id = Parameter.IntegerValue;
      return element.GetOrderedParameters().FirstOrDefault(p => p.Id.IntegerValue == id);
    }
  }
}
