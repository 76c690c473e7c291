namespace AlvoRix
{
    /// <summary>
    /// Structural point (key 30/point number, record id 0): local axes (3x3, row by row) and
    /// coordinates. All records under a point start with their id.
    /// </summary>
    unsafe public struct cs_gpt
    {
        public int m_id;
        public fixed float m_t[9];
        public fixed float m_xyz[3];
    }

    /// <summary>
    /// Footing definition of a structural point (record id 5).
    /// </summary>
    unsafe public struct cs_gpt_foo
    {
        public int m_id;
        public int m_pos;
        public int m_type;
        public int m_igp;
        public int m_idr;
        public int m_ir1;
        public int m_mno;
        public int m_mrf;
        public int m_nrsp;
        public float m_bx;
        public float m_by;
        public float m_hi;
        public float m_ha;
        public float m_ex;
        public float m_ey;
        public float m_ez;
        public float m_slho;
        public float m_slhi;
        public float m_slwx;
        public float m_slwy;
        public float m_slgu;
        public float m_slgl;
        public float m_sxt;
        public float m_syt;
        public float m_sxb;
        public float m_syb;
        public float m_covt;
        public float m_covb;
        public float m_covl;
        public float m_clx;
        public float m_cly;
        public fixed float m_t[9];
    }

    /// <summary>
    /// Footing reinforcement of a structural point (record id 1005): m_n_as areas in m_as.
    /// </summary>
    public struct cs_gpt_frr
    {
        public int m_id;
        public int m_type;
        public int m_n_as;
        public int m_ir1;
        public int m_ir2;
        public float m_xoff;
        public float m_yoff;
        public float m_res1;
        public float m_res2;
        public cs_gpt_frr.AsBuffer m_as;

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=40), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct AsBuffer
        {
            public float FixedElementField;
        }
    }

    /// <summary>
    /// Footing sleeve properties of a structural point (record id 1006).
    /// </summary>
    public struct cs_gpt_slp
    {
        public int m_id;
        public int m_ir1;
        public int m_ir2;
        public int m_ir3;
        public float m_hswo;
        public float m_hswi;
        public float m_wxwu;
        public float m_wywu;
        public float m_wxwl;
        public float m_wywl;
        public float m_wxgu;
        public float m_wygu;
        public float m_wxgl;
        public float m_wygl;
    }

    /// <summary>
    /// Unique identifier of a structural point (record id 999): the element's GUID packed four
    /// characters to an int.
    /// </summary>
    unsafe public struct cs_spt_guid
    {
        public int m_id;
        public fixed int m_idbim[16];
    }

    /// <summary>
    /// Structural line (key 31/line number, record id 0).
    /// </summary>
    public struct cs_gln
    {
        public int m_id;
    }

    /// <summary>
    /// Beam properties of a structural line (record id 101): cross sections at start and end and
    /// the eccentricities at both ends.
    /// </summary>
    unsafe public struct cs_sln_beam
    {
        public int m_id;
        public fixed int m_nq[2];
        public float m_exa;
        public float m_eya;
        public float m_eza;
        public float m_exe;
        public float m_eye;
        public float m_eze;
    }

    /// <summary>
    /// Unique identifier of a structural line (record id 999).
    /// </summary>
    unsafe public struct cs_sln_guid
    {
        public int m_id;
        public fixed int m_idbim[16];
    }

    /// <summary>
    /// Structural region (key 32/region number, record id 0): material and group.
    /// </summary>
    public struct cs_gar
    {
        public int m_id;
        public int m_nom;
        public int m_nog;
    }

    /// <summary>
    /// One outer boundary line of a structural region (record id 1).
    /// </summary>
    public struct cs_gar_boun
    {
        public int m_id;
        public int m_ng;
    }

    /// <summary>
    /// One inner boundary (hole) line of a structural region (record id 2).
    /// </summary>
    public struct cs_gar_hole
    {
        public int m_id;
        public int m_ng;
    }

    /// <summary>
    /// Unique identifier of a structural region (record id 999).
    /// </summary>
    unsafe public struct cs_sar_guid
    {
        public int m_id;
        public fixed int m_idbim[16];
    }
}
