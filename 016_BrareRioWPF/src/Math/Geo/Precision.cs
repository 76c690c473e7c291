namespace BrareRio.WPF.Math.Geo
{
    public static class Precision
    {
        /// <summary>
        /// In old releases the given value was used as the "min" value. It was
        /// used to determin if a value is almost 0 or near. In newer version
        /// this was fixed
        /// </summary>
        public static double DEps => 1E-5; // 1e-05

        public static double DEps2 => 2E-10;

        public static int CalculateHashCode(double value)
        {
            // The value is scaled to 1e-5 steps and rounded half up. Casting to int truncates
            // toward zero, so negative values are rounded toward zero, not down.
            return ((int)((value * 100000) + 0.5)).GetHashCode();
        }

        public static double TolAngle => 1.0E-05;
    }
}
