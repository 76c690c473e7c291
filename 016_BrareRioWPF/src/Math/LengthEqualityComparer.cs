using System.Collections.Generic;
using System;

namespace BrareRio.WPF.Math
{
	public class LengthEqualityComparer : IEqualityComparer<double>
	{
		// Tolerance
		private double _tol = 1e-07;

		public LengthEqualityComparer()
		{ }

		public LengthEqualityComparer(double tol)
		{
			_tol = System.Math.Abs(tol);
		}

		/// <summary>
		/// The match is strict: values exactly the tolerance apart are not equal. A NaN difference
		/// also counts as not equal.
		/// </summary>
		public bool Equals(double a, double b)
		{
			if (!(System.Math.Abs(b - a) < _tol))
			{ return false; }
			else
			{ return true; }
		}

		public int GetHashCode(double val)
        {
			// Equality within a tolerance is not transitive, so no rounding step keeps all equal
			// values together; every value shares one hash.
			return 0;
		}
	}
}
