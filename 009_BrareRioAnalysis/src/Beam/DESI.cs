// Beam design input record DESI (missing from the repo): written from its callers in BeamDatWriter, BeamDesignItem (createbeamdesigndlg) and BeamDesignCmd.
using System;
using BrareRio.Analysis.UI;

namespace BrareRio.Analysis.Beam
{
    /// <summary>
    /// Design control: the compression strut angle (variable or a fixed TETA) for a design TYPE.
    /// </summary>
    [Serializable]
    public class DESI : InputRecord
    {
        [DatItem("TETA", Default = 45.0, Format = "F2", Description = "Compression strut angle")]
        public double teta;

        /// <summary>
        /// A variable strut angle (TETA VAR) replaces the value teta.
        /// </summary>
        public bool teta_var = true;

        [DatItem("TYPE", Default = TYPE.WEB, Description = "Part of the cross section designed")]
        public TYPE type;

        public DESI()
        {
            DatItemAttribute.SetDefaultValues(this);
        }

        /// <summary>
        /// Takes the strut angle settings the user made in the beam design dialog.
        /// </summary>
        public DESI(BeamDesignDlgData.CtrlData ctrl) : this()
        {
            teta_var = ctrl.VariableStrutAngle;
            teta = ctrl.StrutAngle;
        }

        public enum TYPE { WEB }
    }
}
