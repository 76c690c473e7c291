/*
 * Declares plain value types that hold only public 32-bit integer and float fields, with no
 * methods or shared state. Each struct's byte layout follows its field order. Every field is 4
 * bytes wide, so no padding appears; cs_quad_est, for example, is 6 × 4 = 24 bytes. Three of the
 * types also embed a nested struct that reserves a fixed 128-byte block.
 */
using System;

namespace AlvoRix
{
    public struct cs_mat_user
    {
        public Int32 m_id;
        /// <summary>
        /// The nested struct is forced to 128 bytes although only its first Int32 is named, so it
        /// has room for 32 Int32 values. Elements after the first can be reached only through
        /// unsafe pointer access from the address of FixedElementField.
        /// </summary>
        [System.Runtime.CompilerServices.UnsafeValueType]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 128)] public struct bo
        {
            public Int32 FixedElementField;
        };
        /// <summary>
        /// Placed after m_id, so the block starts at byte offset 4 and cs_mat_user is 132 bytes in
        /// total.
        /// </summary>
        public bo m_bit;

    };

    public struct cs_mat_spe
    {
        public Int32 m_id;
        public Int32 m_type;
        public Int32 m_exp;
        /// <summary>
        /// Same 128-byte reserved block as in cs_mat_user, but with a float element, giving room
        /// for 32 floats.
        /// </summary>
        [System.Runtime.CompilerServices.UnsafeValueType]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 128)] public struct cb
        {
            public Single FixedElementField;
        };
        /// <summary>
        /// Follows three Int32 fields, so the block starts at offset 12 and the struct is 140
        /// bytes.
        /// </summary>
        public cb m_rval;

    };

    public struct cs_mat_shr
    {
        public Int32 m_id;
        public Int32 m_type;
        public Int32 m_title;
        [System.Runtime.CompilerServices.UnsafeValueType]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 128)] public struct cd
        {
            public float FixedElementField;
        }; 
        /// <summary>
        /// Same shape as cs_mat_spe, with 32 floats at offset 12 and 140 bytes in total.
        /// </summary>
        public cd m_rval;

    };

    public struct cs_node_kig_id
    {
        public Int32 m_nr;
        public Int32 m_nd;

    };

    public struct cs_node_kig
    {
        public Int32 m_ktl;
        /// <summary>
        /// Nested by value, so its two Int32 fields sit inline at offsets 4 and 8, and cs_node_kig
        /// is 12 bytes.
        /// </summary>
        public cs_node_kig_id m_id;

    };

    public struct cs_node_grc
    {
        public Int32 m_id;
        public Int32 m_maxgrp;

    };

    public struct cs_node_kih
    {
        public Int32 m_ng;
        public Int32 m_nr;
        public Int32 m_kr;

    };

    public struct cs_node_kic
    {
        public Int32 m_id;
        public Int32 m_nlev;
        public Int32 m_nkin;
        public Int32 m_nvar;

    };

    public struct cs_quad_edh
    {
        public Int32 m_id1;
        public Int32 m_id2;
        public Int32 m_nedg;
        public Int32 m_mqua;

    };

    public struct cs_quad_est
    {
        public Int32 m_nr;
        public float m_sigx;
        public float m_sigy;
        public float m_tau;
        public float m_sigz;
        public float m_hopt;

    };

    public struct cs_quad_esc
    {
        public Int32 m_nr;
        public float m_sigx;
        public float m_sigy;
        public float m_svxy;
        public float m_sigz;
        public float m_err;

    };

    public struct cs_n_flow
    {
        public Int32 m_nr;
        public Int32 m_type;
        public float m_h;
        public float m_ux;
        public float m_uy;
        public float m_uz;

    };

    public struct cs_n_flowt
    {
        public Int32 m_id;
        public Int32 m_ids;
        public float m_time;
        public float m_dtime;

    };

    public struct cs_qcut_dir
    {
        public Int32 m_nr;
        public Int32 m_typ;
        public Int32 m_mnr;
        public float m_alf;
        public float m_emod;
        public float m_e90;

    };

    public struct cs_qcut_out
    {
        public Int32 m_nr;
        public Int32 m_typ;
        public Int32 m_line;
        public float m_x;
        public float m_y;

    };

    public struct cs_mtxt_0
    {
        public Int32 m_id;
        public Int32 m_lf;
        public Int32 m_bits;
        public Int32 m_nfl;
        public Int32 m_nqu;
        public Int32 m_nno;

    };

    public struct cs_mtxt_nod
    {
        public Int32 m_no;
        public Int32 m_quad;
        public float m_s;
        public float m_t;

    };

    public struct cs_mtxt_elm
    {
        public Int32 m_no;
        public Int32 m_quad;
        public Int32 m_n1;
        public Int32 m_n2;
        public Int32 m_n3;
        public Int32 m_n4;
    };
}
