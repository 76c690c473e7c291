namespace BrareRio.ExtensionMethods
{
    /// <summary>
    /// Unit conversions between the host's internal length unit (feet) and meters.
    /// </summary>
    public static class Extensions
    {
        public const double MetersPerFoot = 0.3048;

        public static double FeetToMeter(this double feet) => feet * MetersPerFoot;

        public static double MeterToFeet(this double meter) => meter / MetersPerFoot;

        /// <summary>The tolerance of the rough comparisons.</summary>
        public const double RoughTolerance = 1e-6;

        /// <summary>True when the two values differ by no more than RoughTolerance.</summary>
        public static bool EqualsRoughly(this double a, double b) => System.Math.Abs(a - b) <= RoughTolerance;

        /// <summary>0 when the values are roughly equal, else -1 or 1 as a is less or greater than b.</summary>
        public static int CompareRoughlyTo(this double a, double b) => a.EqualsRoughly(b) ? 0 : (a < b ? -1 : 1);
    }
}
