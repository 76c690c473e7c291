namespace AlvoRix
{
    /// <summary>
    /// Quad element record (key 200/0): number, region code (m_nra / 8192 is the structural
    /// region), corner nodes, thicknesses (centre and four nodes) and local axes (3x3, row by row).
    /// </summary>
    unsafe public struct cs_quad
    {
        public int m_nr;
        public int m_nra;
        public fixed int m_node[4];
        public cs_quad.ThickBuffer m_thick;
        public cs_quad.TBuffer m_t;

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=20), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct ThickBuffer
        {
            public float FixedElementField;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=36), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct TBuffer
        {
            public float FixedElementField;
        }
    }

    /// <summary>
    /// Quad forces per length at node m_nr (key 211/load case).
    /// </summary>
    public struct cs_quad_nfo
    {
        public int m_nr;
        public int m_ng;
        public float m_mxx;
        public float m_myy;
        public float m_mxy;
        public float m_vx;
        public float m_vy;
        public float m_nx;
        public float m_ny;
        public float m_nxy;
    }

    /// <summary>
    /// Design case header of quad reinforcement (key 260/design case, record number 0): the case
    /// name as UTF-16 text.
    /// </summary>
    unsafe public struct cs_quad_ric
    {
        public int m_nr;
        public fixed int m_text[32];
    }

    /// <summary>
    /// Required quad reinforcement at node m_nr (key 261/design case); record number 0 holds the
    /// maximum over the whole system.
    /// </summary>
    public struct cs_quad_rfc
    {
        public int m_nr;
        public float m_aso;
        public float m_asoq;
        public float m_asu;
        public float m_asuq;
        public float m_rio;
        public float m_rioq;
        public float m_riu;
        public float m_riuq;
        public float m_ass;
        public float m_asoi;
        public float m_asui;
        public float m_rioi;
        public float m_riui;
    }
}
