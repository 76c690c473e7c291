// Stand-in for the Revit API (Autodesk.Revit.DB.UnitUtils): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// Converts values between display units and the internal units (feet, radians, kg·ft/s²).
  /// </summary>
  public static class UnitUtils
  {
    private const double FootInMeters = 0.3048;

    /// <summary>How many internal units one display unit is.</summary>
    private static readonly Dictionary<string, double> s_factors = new Dictionary<string, double>
    {
      { UnitTypeId.Feet.TypeId, 1.0 },
      { UnitTypeId.Meters.TypeId, 1.0 / FootInMeters },
      { UnitTypeId.Centimeters.TypeId, 0.01 / FootInMeters },
      { UnitTypeId.Millimeters.TypeId, 0.001 / FootInMeters },
      { UnitTypeId.SquareMeters.TypeId, 1.0 / (FootInMeters * FootInMeters) },
      { UnitTypeId.CubicMeters.TypeId, 1.0 / (FootInMeters * FootInMeters * FootInMeters) },
      { UnitTypeId.Radians.TypeId, 1.0 },
      { UnitTypeId.Degrees.TypeId, Math.PI / 180.0 },
      { UnitTypeId.Kilonewtons.TypeId, 1000.0 / FootInMeters },
      { UnitTypeId.KilonewtonMeters.TypeId, 1000.0 / (FootInMeters * FootInMeters) },
      { UnitTypeId.General.TypeId, 1.0 },
      { UnitTypeId.NewtonsPerSquareMillimeter.TypeId, 1.0e6 * FootInMeters },
      { UnitTypeId.KilogramsPerCubicMeter.TypeId, FootInMeters * FootInMeters * FootInMeters },
      { UnitTypeId.Custom.TypeId, 1.0 },
      { UnitTypeId.KilonewtonsPerMeter.TypeId, 1000.0 },
      { UnitTypeId.KilonewtonMetersPerMeter.TypeId, 1000.0 / FootInMeters },
      { UnitTypeId.SquareMetersPerMeter.TypeId, 1.0 / FootInMeters },
    };

    /// <summary>The factors of the force-per-area, stress and spring units.</summary>
    static UnitUtils()
    {
      s_factors[UnitTypeId.KilonewtonsPerSquareMeter.TypeId] = 1000.0 * FootInMeters;
      s_factors[UnitTypeId.Kilograms.TypeId] = 1.0;
      s_factors[UnitTypeId.Megapascals.TypeId] = 1.0e6 * FootInMeters;
      s_factors[UnitTypeId.KilonewtonsPerCubicMeter.TypeId] = 1000.0 * FootInMeters * FootInMeters;
      s_factors[UnitTypeId.KilonewtonMetersPerDegree.TypeId] = 1000.0 / (FootInMeters * FootInMeters) * 180.0 / Math.PI;
      s_factors[UnitTypeId.KilonewtonMetersPerDegreePerMeter.TypeId] = 1000.0 / FootInMeters * 180.0 / Math.PI;
    }

    private static double factor(ForgeTypeId unitTypeId)
    {
      if (unitTypeId == null || !s_factors.TryGetValue(unitTypeId.TypeId, out double f))
        throw new Autodesk.Revit.Exceptions.ArgumentException("Unknown unit: " + unitTypeId);
      return f;
    }

    /// <summary>
    /// Celsius has no factor in this stub, so IsUnit gives false for it and converting it throws.
    /// Revit stores temperature internally in kelvin and converts Celsius with an offset, which the
    /// plain multiply and divide here cannot express.
    /// </summary>
    public static bool IsUnit(ForgeTypeId forgeTypeId) => forgeTypeId != null && s_factors.ContainsKey(forgeTypeId.TypeId);
    public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * factor(unitTypeId);
    public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value / factor(unitTypeId);
    public static double Convert(double value, ForgeTypeId currentUnitTypeId, ForgeTypeId desiredUnitTypeId) => value * factor(currentUnitTypeId) / factor(desiredUnitTypeId);
  }
}
