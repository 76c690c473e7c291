// Stand-in for the Revit API (Autodesk.Revit.DB.SpecTypeId): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public static class SpecTypeId
  {
    /// <summary>
    /// Each getter here builds a new ForgeTypeId from a short fixed string such as "spec:length".
    /// Revit's SpecTypeId gives its own namespaced type identifiers instead, so a TypeId string
    /// from this stub will not match the one Revit returns for the same spec.
    /// </summary>
    public static ForgeTypeId Custom => new ForgeTypeId("spec:custom");
    public static ForgeTypeId Length => new ForgeTypeId("spec:length");
    public static ForgeTypeId Area => new ForgeTypeId("spec:area");
    public static ForgeTypeId Volume => new ForgeTypeId("spec:volume");
    public static ForgeTypeId Angle => new ForgeTypeId("spec:angle");
    public static ForgeTypeId Number => new ForgeTypeId("spec:number");
    public static ForgeTypeId Force => new ForgeTypeId("spec:force");
    public static ForgeTypeId Moment => new ForgeTypeId("spec:moment");
    public static ForgeTypeId LinearForce => new ForgeTypeId("spec:linearForce");
    public static ForgeTypeId LinearMoment => new ForgeTypeId("spec:linearMoment");
    public static ForgeTypeId ReinforcementArea => new ForgeTypeId("spec:reinforcementArea");
    public static ForgeTypeId ReinforcementAreaPerUnitLength => new ForgeTypeId("spec:reinforcementAreaPerUnitLength");
    public static ForgeTypeId Displacement => new ForgeTypeId("spec:displacement");
    public static ForgeTypeId SectionProperty => new ForgeTypeId("spec:sectionProperty");
    public static ForgeTypeId PointSpringCoefficient => new ForgeTypeId("spec:pointSpringCoefficient");
    public static ForgeTypeId LineSpringCoefficient => new ForgeTypeId("spec:lineSpringCoefficient");
    public static ForgeTypeId RotationalPointSpringCoefficient => new ForgeTypeId("spec:rotationalPointSpringCoefficient");
    public static ForgeTypeId RotationalLineSpringCoefficient => new ForgeTypeId("spec:rotationalLineSpringCoefficient");
    public static ForgeTypeId HvacTemperature => new ForgeTypeId("spec:hvacTemperature");
    public static ForgeTypeId ReinforcementLength => new ForgeTypeId("spec:reinforcementLength");
    public static ForgeTypeId BarDiameter => new ForgeTypeId("spec:barDiameter");
    public static ForgeTypeId ReinforcementSpacing => new ForgeTypeId("spec:reinforcementSpacing");
    public static ForgeTypeId ReinforcementCover => new ForgeTypeId("spec:reinforcementCover");
    public static ForgeTypeId CrackWidth => new ForgeTypeId("spec:crackWidth");
    public static ForgeTypeId SectionDimension => new ForgeTypeId("spec:sectionDimension");
    public static ForgeTypeId AreaForce => new ForgeTypeId("spec:areaForce");
    public static ForgeTypeId Stress => new ForgeTypeId("spec:stress");

    public static class String
    {
      public static ForgeTypeId Text => new ForgeTypeId("spec:string.text");
    }

    public static class Boolean
    {
      public static ForgeTypeId YesNo => new ForgeTypeId("spec:bool.yesno");
    }

    public static class Int
    {
      public static ForgeTypeId Integer => new ForgeTypeId("spec:int.integer");
    }
  }
}
