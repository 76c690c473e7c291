/*
 * Orders doubles, treating any two closer than the tolerance as equal.
 */
using System.Collections.Generic;
using System;

namespace BrareRio.WPF.Math
{
	public class LengthComparer : IComparer<double>
	{
		// Tolerance
		private double _tol = 1e-07;

		public LengthComparer()
		{ }

		public LengthComparer(double tol)
		{
			_tol = System.Math.Abs(tol);
		}

		public int Compare(double a, double b)
		{
			// A gap exactly equal to the tolerance compares unequal.
			if (System.Math.Abs(b - a) < _tol)
			{ return 0; }
			else if (a < b)
			{ return -1; }
			else
			{ return 1; }
		}
	}
}
