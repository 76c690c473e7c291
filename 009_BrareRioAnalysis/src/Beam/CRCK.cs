// Beam design input record CRCK (missing from the repo): written from its callers in BeamDatWriter, BeamDesignItem (createbeamdesigndlg) and BeamDesignCmd.
using System;
using BrareRio.Analysis.UI;

namespace BrareRio.Analysis.Beam
{
    /// <summary>
    /// Crack width analysis data: the allowed crack width wk (in m, written in mm) and the
    /// effective tensile strength of the concrete.
    /// </summary>
    [Serializable]
    public class CRCK : InputRecord
    {
        [DatItem("WK", Default = 0.0003, Format = "F2", Description = "Allowed crack width")]
        public double wk;

        [DatItem("FCTE", Format = "F2", Description = "Effective tensile strength of the concrete")]
        public double fcte;

        public CRCK()
        {
            DatItemAttribute.SetDefaultValues(this);
        }

        /// <summary>
        /// Takes the crack width data the user entered in the beam design dialog.
        /// </summary>
        public void Set(BeamDesignDlgData.CrckData crck)
        {
            wk = crck.CrackWidth;
            fcte = crck.TensileStrengthConcrete;
        }
    }
}
