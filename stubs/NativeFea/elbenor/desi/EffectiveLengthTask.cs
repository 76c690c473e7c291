// Stand-in for the native elbenor::desi::EffectiveLengthTask: not the maker's code, written from the wrapper's calls.
using System;
using System.Runtime.InteropServices;

namespace elbenor.desi
{
    /// <summary>
    /// Effective length factor of a column from the restraint degrees at its ends (0 free, 1 fixed).
    /// Held against sway at both ends: 0.5 sqrt((1 + k1/(0.45 + k1))(1 + k2/(0.45 + k2))); else
    /// max(sqrt(1 + 10 k1 k2/(k1 + k2)), (1 + k1/(1 + k1))(1 + k2/(1 + k2))), with the end
    /// flexibility k = (1 - rotational degree) / rotational degree.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EffectiveLengthTask
    {
        public double upper_translational, upper_rotational, lower_translational, lower_rotational;
        public double beta;

        public static unsafe EffectiveLengthTask* Create(EffectiveLengthTask* p)
        {
            p->upper_translational = p->lower_translational = 1.0;
            p->upper_rotational = p->lower_rotational = 0.0;
            p->beta = 0.0;
            return p;
        }

        public static unsafe void Destroy(EffectiveLengthTask* p)
        {
        }

        public static unsafe void SetUpperDegree(EffectiveLengthTask* p, double translational, double rotational)
        {
            p->upper_translational = translational;
            p->upper_rotational = rotational;
        }

        public static unsafe void SetLowerDegree(EffectiveLengthTask* p, double translational, double rotational)
        {
            p->lower_translational = translational;
            p->lower_rotational = rotational;
        }

        public static unsafe void Calculate(EffectiveLengthTask* p)
        {
            double k1 = Flexibility(p->upper_rotational);
            double k2 = Flexibility(p->lower_rotational);
            if (p->upper_translational >= 1.0 && p->lower_translational >= 1.0)
            {
                p->beta = 0.5 * Math.Sqrt(Braced(k1) * Braced(k2));
            }
            else
            {
                double a = Math.Sqrt(1.0 + 10.0 * Series(k1, k2));
                p->beta = Math.Max(a, Sway(k1) * Sway(k2));
            }
        }

        public static unsafe double GetBeta(EffectiveLengthTask* p)
        {
            return p->beta;
        }

        private static double Flexibility(double rotational) => rotational <= 0.0 ? double.PositiveInfinity : (1.0 - Math.Min(rotational, 1.0)) / rotational;
        private static double Braced(double k) => double.IsInfinity(k) ? 2.0 : 1.0 + k / (0.45 + k);
        private static double Sway(double k) => double.IsInfinity(k) ? 2.0 : 1.0 + k / (1.0 + k);
        /// <summary>k1 k2 / (k1 + k2), the limit where one end is pinned (k infinite), 0 when both are fixed.</summary>
        private static double Series(double k1, double k2) => double.IsInfinity(k1) ? k2 : double.IsInfinity(k2) ? k1 : (k1 + k2) > 0.0 ? k1 * k2 / (k1 + k2) : 0.0;
    }
}
