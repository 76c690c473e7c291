// Beam design input record DEFL (missing from the repo): written from its callers in BeamDatWriter, BeamDesignItem (createbeamdesigndlg) and BeamDesignCmd.
using System;
using BrareRio.Analysis.UI;

namespace BrareRio.Analysis.Beam
{
    /// <summary>
    /// Deflection analysis data: creep coefficient and shrinkage strain (plain form), or the time,
    /// humidity and temperature inputs they are derived from (extended form).
    /// </summary>
    [Serializable]
    public class DEFL : InputRecord
    {
        [DatItem("PHI", Default = 2.5, Format = "F2", Description = "Final creep coefficient")]
        public double phi;

        [DatItem("EPCS", Default = 0.4, Format = "F3", Description = "Shrinkage strain")]
        public double epcs;

        [DatItem("BETA", Default = 0.5, Format = "F2", Description = "Coefficient for the duration of loading")]
        public double beta;

        [DatItem("T", Default = 18250.0, Format = "0.", Description = "Duration of the interval")]
        public double t;

        [DatItem("RH", Default = 50.0, Format = "0.", Description = "Relative air humidity")]
        public double rh;

        [DatItem("TEMP", Default = 20.0, Format = "0.", Description = "Temperature")]
        public double temp;

        [DatItem("T0", Default = 28.0, Format = "0.", Description = "Age of the concrete at loading")]
        public double t0;

        [DatItem("TS", Default = 3.0, Format = "0.", Description = "Age of the concrete at the start of shrinking")]
        public double ts;

        public DEFL()
        {
            DatItemAttribute.SetDefaultValues(this);
        }

        public void Set(DEFL other)
        {
            phi = other.phi;
            epcs = other.epcs;
            beta = other.beta;
            t = other.t;
            rh = other.rh;
            temp = other.temp;
            t0 = other.t0;
            ts = other.ts;
        }

        /// <summary>
        /// Takes the deflection data the user entered in the beam design dialog.
        /// </summary>
        public void Set(BeamDesignDlgData.DeflData defl)
        {
            phi = defl.CreepCoefficient;
            epcs = defl.ShrinkageStrain;
            beta = defl.Beta;
            t = defl.IntervalDuration;
            rh = defl.AirHumidity;
            temp = defl.Temperature;
            t0 = defl.LoadingAge;
            ts = defl.ShrinkingAge;
        }
    }
}
