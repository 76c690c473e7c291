using System;
using System.Collections.Generic;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// CUSTOM COMPARER FOR BAR DIAMETERS. NECESSARY SINCE WITHIN REVIT IT NOT POSSIBLE TO CALCULATE THE 
    /// EXACT SAME DOUBLE VALUE, POSSIBLY CAUSING T HAT WITHIN THE DICTIONARY KEY-VALUE-PAIRS IT:
    /// CANT HIT THE RIGHT KEY, BECAUSE WHILE THE KEY IS ~ 30.00000000546645 THE ENTERING VALUE IS 
    /// 29.999999987464897
    /// </summary>
    public class BarDiameterEqualityComparer : IEqualityComparer<double>
    {
        public bool Equals(double a, double b)
        {
            double epsilon = 1e-7;
            // Both sides round to 5 decimals, so 29.999999987464897 and 30.00000000546645 both
            // become 30.0 and compare equal; the epsilon only absorbs error left by rounding.
            if( Math.Abs(Math.Round(b,5) - Math.Round(a,5) ) < epsilon)
                return true;
            else
                return false; 
        }
       

        #region IEqualityComparer<double> Members

         public int GetHashCode(double val)
        {
            // Hashes the same rounded value Equals compares, so equal diameters land in one
            // bucket.
            return Math.Round(val, 5).GetHashCode();
        }

        #endregion
    }
}
