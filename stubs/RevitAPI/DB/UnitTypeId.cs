// Stand-in for the Revit API (Autodesk.Revit.DB.UnitTypeId): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// Each TypeId here is a short form such as unit:feet, while Revit's identifiers carry an
  /// autodesk.unit prefix and a version suffix, so TypeId text saved from or compared with Revit
  /// will not match these.
  /// </summary>
  public static class UnitTypeId
  {
    public static ForgeTypeId Custom => new ForgeTypeId("unit:custom");
    public static ForgeTypeId Feet => new ForgeTypeId("unit:feet");
    public static ForgeTypeId Meters => new ForgeTypeId("unit:meters");
    public static ForgeTypeId Centimeters => new ForgeTypeId("unit:centimeters");
    public static ForgeTypeId Millimeters => new ForgeTypeId("unit:millimeters");
    public static ForgeTypeId SquareMeters => new ForgeTypeId("unit:squareMeters");
    public static ForgeTypeId CubicMeters => new ForgeTypeId("unit:cubicMeters");
    public static ForgeTypeId Degrees => new ForgeTypeId("unit:degrees");
    public static ForgeTypeId Radians => new ForgeTypeId("unit:radians");
    public static ForgeTypeId Kilonewtons => new ForgeTypeId("unit:kilonewtons");
    public static ForgeTypeId NewtonsPerSquareMillimeter => new ForgeTypeId("unit:newtonsPerSquareMillimeter");
    public static ForgeTypeId KilogramsPerCubicMeter => new ForgeTypeId("unit:kilogramsPerCubicMeter");
    public static ForgeTypeId KilonewtonMeters => new ForgeTypeId("unit:kilonewtonMeters");
    public static ForgeTypeId General => new ForgeTypeId("unit:general");
    public static ForgeTypeId KilonewtonsPerMeter => new ForgeTypeId("unit:kilonewtonsPerMeter");
    public static ForgeTypeId KilonewtonMetersPerMeter => new ForgeTypeId("unit:kilonewtonMetersPerMeter");
    public static ForgeTypeId SquareMetersPerMeter => new ForgeTypeId("unit:squareMetersPerMeter");
    public static ForgeTypeId KilonewtonsPerSquareMeter => new ForgeTypeId("unit:kilonewtonsPerSquareMeter");
    public static ForgeTypeId Megapascals => new ForgeTypeId("unit:megapascals");
    public static ForgeTypeId KilonewtonsPerCubicMeter => new ForgeTypeId("unit:kilonewtonsPerCubicMeter");
    public static ForgeTypeId KilonewtonMetersPerDegree => new ForgeTypeId("unit:kilonewtonMetersPerDegree");
    public static ForgeTypeId KilonewtonMetersPerDegreePerMeter => new ForgeTypeId("unit:kilonewtonMetersPerDegreePerMeter");
    public static ForgeTypeId Celsius => new ForgeTypeId("unit:celsius");
    public static ForgeTypeId Kilograms => new ForgeTypeId("unit:kilograms");
  }
}
