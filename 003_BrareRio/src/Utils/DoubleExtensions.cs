/*
 * Extension forms of the Math tolerance tests: each forwards to the Math method of the same name,
 * so results and the 1e-9 default match exactly.
 */
namespace BrareRio.Utils
{
  /// <summary>The comparisons of Math, called on the value itself (x.isZero()).</summary>
  public static class DoubleExtensions
  {
    /// <summary>
    /// Math resolves to BrareRio.Utils.Math here, not System.Math, because that class is declared
    /// in the enclosing namespace.
    /// </summary>
    public static bool isZero(this double value) { return Math.isZero(value); }
    public static bool isZero(this double value, double tolerance) { return Math.isZero(value, tolerance); }
    public static bool isEqual(this double a, double b) { return Math.isEqual(a, b); }
    public static bool isEqual(this double a, double b, double tolerance) { return Math.isEqual(a, b, tolerance); }
    public static bool isAlmostEqualTo(this double a, double b) { return Math.isAlmostEqualTo(a, b); }
    public static bool isAlmostEqualTo(this double a, double b, double tolerance) { return Math.isAlmostEqualTo(a, b, tolerance); }
    /// <summary>
    /// Strict test: 2e-9.isGreater(0) is true and 5e-10.isGreater(0) is false; these four ordering
    /// tests take no tolerance argument here.
    /// </summary>
    public static bool isGreater(this double a, double b) { return Math.isGreater(a, b); }
    public static bool isGreaterOrEqual(this double a, double b) { return Math.isGreaterOrEqual(a, b); }
    public static bool isLess(this double a, double b) { return Math.isLess(a, b); }
    public static bool isLessOrEqual(this double a, double b) { return Math.isLessOrEqual(a, b); }
    /// <summary>The value read as internal feet, in meters (Units.ft2m).</summary>
    public static double ft2m(this double value) { return Units.ft2m(value); }
  }
}
