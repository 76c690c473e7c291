using System;
using System.Runtime.InteropServices;
namespace AlvoRix
{
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>
    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis
	{
		/// <summary>
		/// Six plain Int32 ids followed by the 68-byte text buffer; the order has to match the
		/// stored record.
		/// </summary>
		public Int32 m_id0;
		public Int32 m_id1;
		public Int32 m_id2;
		public Int32 m_id3;
		public Int32 m_id4;
		public Int32 m_id5;
		public fixed Int32 m_text[17];
	}

    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>
    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_arc
	{
		public Int32 m_iln;
		public Int32 m_idf;
		public float m_r;
		/// <summary>
		/// Each 3*1 buffer is three floats, one xyz triple, laid out one after another.
		/// </summary>
		public fixed float m_xyz[3*1];
		public fixed float m_dir[3*1];
		public fixed float m_xyza[3*1];
		public fixed float m_xyze[3*1];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_quavotra
	{
		public Int32 m_id0;
		public Int32 m_id1;
		public Int32 m_id2;
		public float m_s;
		/// <summary>
		/// Five floats each for m_l and m_r; changing either count moves every later field.
		/// </summary>
		public fixed float m_l[5*1];
		public fixed float m_r[5*1];
		public fixed float m_xyz[3*1];
		public fixed float m_dir[3*1];
		public fixed float m_d[2*1];
		public float m_tau;
		/// <summary>
		/// A single Int32 here, not the 17-element text buffer the other records use.
		/// </summary>
		public Int32 m_txt;
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_cpt
	{
		public Int32 m_iln;
		public float m_w;
		public fixed float m_xyz[3*1];
		public fixed float m_dir[3*1];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_geo
	{
		public Int32 m_iln;
		public float m_gpg;
		public float m_gpa;
		public float m_dd;
		public float m_s1;
		public fixed float m_xyz1[3*1];
		public fixed float m_dxyz1[3*1];
		public float m_rg1;
		public float m_ra1;
		public float m_s2;
		public fixed float m_xyz2[3*1];
		public fixed float m_dxyz2[3*1];
		public float m_rg2;
		public float m_ra2;
		public float m_xat;
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_itb
	{
		public Int32 m_id0;
		public Int32 m_ids;
		public Int32 m_typ;
		public Int32 m_npt;
		public Int32 m_grp;
		/// <summary>
		/// The 1*2 buffer holds two Int32 values, eight bytes, placed before m_segt.
		/// </summary>
		public fixed Int32 m_nos[1*2];
		public Int32 m_segt;
		public float m_s;
		public float m_y;
		public float m_z;
		public float m_alf;
		public float m_alfx;
		public float m_alfy;
		public float m_alfz;
		public float m_incr;
		public float m_incl;
		/// <summary>
		/// Five Int32 entries, the same count as m_srule in cs_axis_plc and cs_axis_prp.
		/// </summary>
		public fixed Int32 m_srule[5*1];
		public fixed Int32 m_text[17];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_itm
	{
		public Int32 m_id0;
		public Int32 m_ids;
		/// <summary>
		/// 32*4 gives 128 floats, 512 bytes after the two ids.
		/// </summary>
		public fixed float m_map[32*4];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_its
	{
		public Int32 m_id0;
		public Int32 m_ids;
		public Int32 m_iref;
		public Int32 m_npt;
		public Int32 m_grp;
		public float m_y;
		public float m_z;
		/// <summary>
		/// These are Int32 buffers even though m_y and m_z just above are floats.
		/// </summary>
		public fixed Int32 m_y_v[1*4];
		public fixed Int32 m_z_v[1*4];
		public fixed Int32 m_text[17];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_nkn
	{
		public Int32 m_iln;
		public Int32 m_deg;
		public fixed float m_s[256*1*1];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_obb
	{
		public Int32 m_iln;
		public float m_s1;
		public float m_s2;
		/// <summary>
		/// Nine floats, a 3*3 block stored in order with no padding.
		/// </summary>
		public fixed float m_ta[3*3];
		public fixed float m_xyz[3*1];
		public fixed float m_xi[3*1];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_opt
	{
		public Int32 m_id0;
		public Int32 m_a_filter;
		public Int32 m_t_filter;
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_plc
	{
		public Int32 m_id0;
		public Int32 m_ids;
		public Int32 m_typ;
		public Int32 m_npt;
		public Int32 m_grp;
		/// <summary>
		/// Compared with cs_axis_itb, this record adds m_ib0, m_idp and six reserved Int32 before
		/// m_s, so shared fields do not sit at the same offsets.
		/// </summary>
		public fixed Int32 m_nos[1*2];
		public Int32 m_ib0;
		public Int32 m_idp;
		public Int32 m_segt;
		/// <summary>
		/// Six Int32 values that must stay in place to keep later fields aligned with the stored
		/// record.
		/// </summary>
		public fixed Int32 m_res[1*6];
		public float m_s;
		public float m_y;
		public float m_z;
		public float m_alf;
		public float m_alfx;
		public float m_alfy;
		public float m_alfz;
		public float m_incr;
		public float m_incl;
		public fixed Int32 m_srule[5*1];
		public fixed Int32 m_text[17];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_prp
	{
		public Int32 m_id0;
		/// <summary>
		/// Four Int32 values, 16 bytes, ahead of m_typ.
		/// </summary>
		public fixed Int32 m_name[4];
		public Int32 m_typ;
		public fixed float m_s_val[5];
		public fixed Int32 m_srule[5];
		/// <summary>
		/// Both rule buffers hold ten Int32 values each.
		/// </summary>
		public fixed Int32 m_vrule[1*10];
		public fixed Int32 m_dvrule[1*10];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_psm
	{
		public Int32 m_id0;
		public Int32 m_idt;
		public Int32 m_type;
		public Int32 m_nsp;
		public Int32 m_id5;
		public Int32 m_jack;
		public Int32 m_lire;
		public fixed Int32 m_iba[3*1*1];
		public Int32 m_nrsv;
		/// <summary>
		/// Five filler Int32 values that keep m_fak at its stored offset.
		/// </summary>
		public fixed Int32 m_dummy[5*1];
		public float m_fak;
		public float m_litz;
		public fixed float m_frsp[1*2];
		public fixed float m_zsp[1*2];
		public fixed Int32 m_textl[17];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_pt
	{
		public Int32 m_iln;
		public float m_s;
		public fixed float m_xyz[3*1];
		public fixed float m_dir[3*1];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	public struct cs_axis_ref
	{
		/// <summary>
		/// Four-byte fields with no fixed buffers, so this struct needs no unsafe context.
		/// </summary>
		public Int32 m_igm;
		public Int32 m_igs;
		public float m_smin;
		public float m_smax;
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_spt
	{
		public Int32 m_iln;
		public float m_s;
		public float m_l;
		public fixed float m_xyz[3*1];
		public fixed float m_dir[3*1];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>
    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_axis_viz
	{
		public Int32 m_iln;
		public Int32 m_color;
		public Int32 m_thick;
		/// <summary>
		/// 64*3 gives 192 floats, room for 64 xyz points.
		/// </summary>
		public fixed float m_pts[64*3*1];
	}
}
