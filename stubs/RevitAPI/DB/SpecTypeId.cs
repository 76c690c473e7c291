// Stand-in for the Revit API (Autodesk.Revit.DB.SpecTypeId): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public static class SpecTypeId
  {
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
