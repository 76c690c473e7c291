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
			// The hash rounds to 7 decimals, so values within the tolerance but on opposite sides
			// of a rounding step get different hashes.
			return System.Math.Round(val, 7).GetHashCode();
		}
	}
}
