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
    }
}
