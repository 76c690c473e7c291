// Beam design input record ECHO (missing from the repo): written from its callers in BeamDatWriter and BeamDesignEchoSet.
using System;

namespace BrareRio.Analysis.Beam
{
    /// <summary>
    /// Output contents of a beam design (one ECHO line per item). The enum order follows the
    /// entry order of the BeamDesignEchoSetDlg lists, which BeamDesignEchoSet casts to and from.
    /// </summary>
    [Serializable]
    public class ECHO : InputRecord
    {
        [DatItem("MAT", Default = MAT.YES, Description = "Material")]
        public MAT mat;

        [DatItem("NCS", Default = NCS.YES, Description = "Cross section")]
        public NCS ncs;

        [DatItem("SYST", Default = SYST.YES, Description = "System")]
        public SYST syst;

        [DatItem("ULS", Default = ULS.YES, Description = "Ultimate limit state")]
        public ULS uls;

        [DatItem("SLS", Default = SLS.YES, Description = "Serviceability limit state")]
        public SLS sls;

        [DatItem("FACT", Default = FACT.YES, Description = "Action factors")]
        public FACT fact;

        [DatItem("COMB", Default = COMB.YES, Description = "Load case combinations")]
        public COMB comb;

        [DatItem("FORC", Default = FORC.YES, Description = "Internal forces")]
        public FORC forc;

        [DatItem("RFC", Default = RFC.YES, Description = "Required reinforcement")]
        public RFC rfc;

        [DatItem("CRCK", Default = CRCK.YES, Description = "Crack width")]
        public CRCK crck;

        [DatItem("DEFL", Default = DEFL.YES, Description = "Deflection")]
        public DEFL defl;

        public enum MAT { NO, YES }
        public enum NCS { NO, YES, FULL, EXTR }
        public enum SYST { NO, YES }
        public enum ULS { NO, YES }
        public enum SLS { NO, YES }
        public enum FACT { NO, YES }
        public enum COMB { NO, YES, FULL, EXTR }
        public enum FORC { NO, YES, FULL, EXTR }
        public enum RFC { NO, YES, FULL, EXTR }
        public enum CRCK { NO, YES, EXTR }
        public enum DEFL { NO, YES, FULL, EXTR }
    }
}
