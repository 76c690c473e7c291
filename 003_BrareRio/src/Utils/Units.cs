/*
 * Converts between Revit's internal units and metric units, and between radians and degrees. Most
 * methods delegate to UnitUtils with a fixed UnitTypeId, and the XYZ and UV helpers apply the
 * scalar length conversion to each coordinate. Methods named to..., m2..., mm2..., cm2... and the
 * like produce internal values, and from... and ...2m methods read them.
 */
using System;
using Autodesk.Revit.DB;

namespace BrareRio.Utils
{
  public static class Units
  {
    /// <summary>
    /// Feet-to-meters factor, since 1 ft = 0.3048 m; the methods below convert through UnitUtils
    /// rather than this constant.
    /// </summary>
    public const double FT_2_M_FAC = 0.3048;
    public static double toInternal(double val, ForgeTypeId type)
      => UnitUtils.ConvertToInternalUnits(val, type);
    public static double fromInternal(double val, ForgeTypeId type)
      => UnitUtils.ConvertFromInternalUnits(val, type);
    /// <summary>
    /// Input coordinates are read as meters, so (1, 0, 0) becomes about (3.28084, 0, 0) in internal
    /// feet.
    /// </summary>
    public static XYZ toInternal(XYZ p)
      => new XYZ(
          toInternal(p.X, UnitTypeId.Meters),
          toInternal(p.Y, UnitTypeId.Meters),
          toInternal(p.Z, UnitTypeId.Meters));
    public static XYZ fromInternal(XYZ p)
      => new XYZ(
          fromInternal(p.X, UnitTypeId.Meters),
          fromInternal(p.Y, UnitTypeId.Meters),
          fromInternal(p.Z, UnitTypeId.Meters));
    /// <summary>
    /// Example: 10 internal feet gives 3.048 m.
    /// </summary>
    public static double ft2m(double val)
      => UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.Meters);
    /// <summary>
    /// Areas scale by the square of the length factor, so 1 internal square foot gives 0.09290304
    /// m².
    /// </summary>
    public static double sqft2sqm(double val)
      => UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.SquareMeters);
    public static double cubft2cubm(double val)
      => UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.CubicMeters);
    public static double m2ft(double val)
      => UnitUtils.ConvertToInternalUnits(val, UnitTypeId.Meters);
    public static double sqm2sqft(double val)
      => UnitUtils.ConvertToInternalUnits(val, UnitTypeId.SquareMeters);
    public static double cubm2cubft(double val)
      => UnitUtils.ConvertToInternalUnits(val, UnitTypeId.CubicMeters);
    public static double ft2mm(double val)
      => UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.Millimeters);
    public static double mm2ft(double val)
      => UnitUtils.ConvertToInternalUnits(val, UnitTypeId.Millimeters);
    public static double ft2cm(double val)
      => UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.Centimeters);
    public static double cm2ft(double mVal)
      => UnitUtils.ConvertToInternalUnits(mVal, UnitTypeId.Centimeters);
    /// <summary>
    /// Gives the same result as fromInternal(XYZ), converting each coordinate separately through
    /// ft2m.
    /// </summary>
    public static XYZ pt2m(XYZ pt)
    {
      // conversion: internal Revit to m
      double ptx = Units.ft2m(pt.X);
      double pty = Units.ft2m(pt.Y);
      double ptz = Units.ft2m(pt.Z);
      return new XYZ(ptx, pty, ptz);
    }
    public static UV pt2m(UV pt)
    {
      // conversion: internal Revit to m
      return new UV(Units.ft2m(pt.U), Units.ft2m(pt.V));
    }
    /// <summary>
    /// Gives the same result as toInternal(XYZ), reading each coordinate as meters.
    /// </summary>
    public static XYZ m2ft(XYZ pt)
    {
      // conversion: m to internal Revit
      double ptx = Units.m2ft(pt.X);
      double pty = Units.m2ft(pt.Y);
      double ptz = Units.m2ft(pt.Z);
      return new XYZ(ptx, pty, ptz);
    }
    public static double rad2deg(double rad)
    {
      // Example: Math.PI / 2 gives 90.0.
      return (rad / Math.PI) * 180.0;
    }
    public static double deg2rad(double deg)
    {
      // Inverse of rad2deg, so 180.0 gives Math.PI.
      return (deg / 180.0) * Math.PI;
    }
  }
}
