// The fire protection proof of a column design: written from its callers (Calculation,
// ColumnDesignItem, ColumnDesignCmd); the first commit lacks it.
using System;
using System.Globalization;

namespace BrareRio.Analysis.Column
{
    /// <summary>
    /// The simplified fire design of a column (method A): the fire resistance class, which of
    /// table 5.2a and equation 5.7 to use, the load level alpha_cc and the effective length in
    /// fire. Stored with the column design item.
    /// </summary>
    [Serializable]
    public class FireProtectionProof
    {
        public bool ProofToMethodA { get; set; }

        /// <summary>Required fire resistance in minutes (R 30, R 60, ...).</summary>
        public int FireResistanceMinutes { get; set; } = 90;

        public bool UseTable5_2a { get; set; } = true;
        public bool UseEquation5_7 { get; set; }
        public double NRdAlphaCC { get; set; } = 0.7;

        /// <summary>Effective column length in fire (m).</summary>
        public double LengthEff { get; set; }

        /// <summary>The class as the design program reads it, e.g. "R90".</summary>
        public string GetFireProtectionClassString()
        {
            return "R" + FireResistanceMinutes.ToString(CultureInfo.InvariantCulture);
        }

        public FireProtectionProof DeepCopy()
        {
            return (FireProtectionProof)MemberwiseClone();
        }
    }
}
