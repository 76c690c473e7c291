// Beam design input record CTRL (missing from the repo): written from its callers in BeamDatWriter, BeamDesignItem (createbeamdesigndlg) and BeamDesignCmd.
using System;
using BrareRio.Analysis.UI;

namespace BrareRio.Analysis.Beam
{
    /// <summary>
    /// Calculation control of a beam design: CTRL SMOO/AXIA/NETT lines, and the combination type
    /// (P, F, R) the deflection is checked with (CTRL DEFL).
    /// </summary>
    [Serializable]
    public class CTRL : InputRecord
    {
        [DatItem("SMOO", Default = SMOO.YES, Description = "Smoothing of the moments over the supports")]
        public SMOO smoo;

        [DatItem("DEFL", Default = DEFL.P, Description = "Combination type of the deflection check")]
        public DEFL defl;

        [DatItem("AXIA", Default = AXIA.NO, Description = "Axial forces taken into account")]
        public AXIA axia;

        [DatItem("NETT", Default = NETT.NO, Description = "Net cross section")]
        public NETT nett;

        public CTRL()
        {
            DatItemAttribute.SetDefaultValues(this);
        }

        /// <summary>
        /// Takes the settings the user made in the beam design dialog.
        /// </summary>
        public CTRL(BeamDesignDlgData.CtrlData ctrl) : this()
        {
            smoo = ctrl.Smoothing;
            defl = ctrl.Deflection;
            axia = ctrl.AxialForces;
            nett = ctrl.NetCrossSection;
        }

        public enum SMOO { NO, YES }

        /// <summary>
        /// P quasi-permanent, F frequent, R rare combinations.
        /// </summary>
        public enum DEFL { P, F, R }

        public enum AXIA { NO, YES }

        public enum NETT { NO, YES }
    }
}
