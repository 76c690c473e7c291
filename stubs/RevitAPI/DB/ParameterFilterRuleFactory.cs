// Stand-in for the Revit API (Autodesk.Revit.DB.ParameterFilterRuleFactory): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public static class ParameterFilterRuleFactory
  {
    public static FilterRule CreateEqualsRule(ElementId parameter, ElementId value) => new FilterElementIdRule(new ParameterValueProvider(parameter), new FilterNumericEquals(), value);
    public static FilterRule CreateEqualsRule(ElementId parameter, int value) => new FilterIntegerRule(new ParameterValueProvider(parameter), new FilterNumericEquals(), value);
    public static FilterRule CreateEqualsRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(new ParameterValueProvider(parameter), new FilterNumericEquals(), value, epsilon);
    public static FilterRule CreateEqualsRule(ElementId parameter, string value) => new FilterStringRule(new ParameterValueProvider(parameter), new FilterStringEquals(), value, true);
    public static FilterRule CreateNotEqualsRule(ElementId parameter, ElementId value) => new FilterInverseRule(CreateEqualsRule(parameter, value));
    public static FilterRule CreateNotEqualsRule(ElementId parameter, int value) => new FilterInverseRule(CreateEqualsRule(parameter, value));
    public static FilterRule CreateNotEqualsRule(ElementId parameter, string value) => new FilterInverseRule(CreateEqualsRule(parameter, value));
  }
}
