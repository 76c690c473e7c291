/*
 * Tolerance comparisons of doubles: each two-argument form passes the default Tolerance to the
 * three-argument form, which tests the difference against it. Strict tests need a gap beyond
 * tolerance and the others accept one within it, so isGreater is the exact negation of
 * isLessOrEqual, and isLess is the exact negation of isGreaterOrEqual.
 */
using System;

namespace BrareRio.Utils
{
  /// <summary>Comparisons of lengths and angles within a tolerance.</summary>
  public static class Math
  {
    /// <summary>The default tolerance: model lengths are in feet.</summary>
    public const double Tolerance = 1.0e-9;

    /// <summary>
    /// Named through System because this class's own name hides System.Math inside the namespace.
    /// </summary>
    public const double PI = System.Math.PI;

    public static bool isZero(double value) { return isZero(value, Tolerance); }
    /// <summary>
    /// Inclusive bound: an absolute value equal to tolerance counts as zero; a NaN operand makes
    /// this and every other test false.
    /// </summary>
    public static bool isZero(double value, double tolerance) { return System.Math.Abs(value) <= tolerance; }
    public static bool isEqual(double a, double b) { return isEqual(a, b, Tolerance); }
    public static bool isEqual(double a, double b, double tolerance) { return System.Math.Abs(a - b) <= tolerance; }
    public static bool isAlmostEqualTo(double a, double b) { return isEqual(a, b, Tolerance); }
    public static bool isAlmostEqualTo(double a, double b, double tolerance) { return isEqual(a, b, tolerance); }
    public static bool isGreater(double a, double b) { return isGreater(a, b, Tolerance); }
    public static bool isGreater(double a, double b, double tolerance) { return a - b > tolerance; }
    public static bool isGreaterOrEqual(double a, double b) { return isGreaterOrEqual(a, b, Tolerance); }
    public static bool isGreaterOrEqual(double a, double b, double tolerance) { return a - b >= -tolerance; }
    public static bool isLess(double a, double b) { return isLess(a, b, Tolerance); }
    public static bool isLess(double a, double b, double tolerance) { return b - a > tolerance; }
    public static bool isLessOrEqual(double a, double b) { return isLessOrEqual(a, b, Tolerance); }
    public static bool isLessOrEqual(double a, double b, double tolerance) { return b - a >= -tolerance; }
  }
}
