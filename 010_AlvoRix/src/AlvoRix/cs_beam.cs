namespace AlvoRix
{
    /// <summary>
    /// Beam record (key 100/0, design elements 120/0): beam number, structural line and its two
    /// end nodes. The beam's cross-section records (cs_beam_sct, first int 0) follow it.
    /// </summary>
    unsafe public struct cs_beam
    {
        public int m_nr;
        public int m_nref;
        public fixed int m_node[2];
    }

    /// <summary>
    /// Beam section forces at position m_x (key 102/load case).
    /// </summary>
    public struct cs_beam_for
    {
        public int m_nr;
        public float m_x;
        public float m_n;
        public float m_vy;
        public float m_vz;
        public float m_mt;
        public float m_my;
        public float m_mz;
        public float m_mb;
        public float m_mt2;
    }

    /// <summary>
    /// Design case header of beam reinforcement (key 106/design case, record number 0): the case
    /// name as UTF-16 text.
    /// </summary>
    unsafe public struct cs_beam_rf0
    {
        public int m_nr;
        public fixed int m_text[32];
    }

    /// <summary>
    /// Required beam reinforcement at position m_x (key 106/design case, record number &gt; 0).
    /// </summary>
    public struct cs_beam_rfc
    {
        public int m_nr;
        public float m_x;
        public float m_aso;
        public float m_asu;
        public float m_asr;
        public float m_rio;
        public float m_riu;
        public float m_rira;
        public float m_aswx;
        public float m_aswy;
        public float m_aswz;
        public float m_ast;
        public float m_atswx;
        public float m_atswz;
    }
}
