using System;
using System.Runtime.InteropServices;
namespace AlvoRix
{
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>
    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_area
	{
		public Int32 m_id0;
		public Int32 m_ng;
		public Int32 m_gid1;
		public Int32 m_gid2;
		public Int32 m_mgri;
		public Int32 m_ngri;
		public Int32 m_mspl;
		public Int32 m_nspl;
		public Int32 m_sflg;
		/// <summary>
		/// Sizes are written as products; 4*3 gives 12 floats, 48 bytes, inline in the record.
		/// </summary>
		public fixed float m_t[4*3];
		public fixed float m_par[8*2];
		public fixed float m_box[3*2];
		/// <summary>
		/// Seventeen Int32 values give 68 bytes of inline text storage, the same width used by the
		/// axis records.
		/// </summary>
		public fixed int m_text[17];
	}

    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>
    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_area_cpi
	{
		public Int32 m_id;
		public Int32 m_it;
		public Int32 m_iu0;
		public Int32 m_iu1;
		public Int32 m_iv0;
		public Int32 m_iv1;
		/// <summary>
		/// The 2*4*3 buffer below holds 24 floats, twice the size of the 4*3 buffers around it.
		/// </summary>
		public fixed float m_sp[4*3];
		public fixed float m_uv[2*2];
		public fixed float m_cxyz[4*3];
		public fixed float m_tinc[2*4*3];
		public fixed float m_twist[4*3];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_area_cpt
	{
		public Int32 m_id;
		/// <summary>
		/// At 9999 floats this struct is about 40 KB, so a local copy takes that much stack space.
		/// </summary>
		public fixed float m_xpar[9999*1*1];
	}
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>

    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_area_nkn
	{
		public int m_iln;
		public int m_deg;
		/// <summary>
		/// Holds at most 256 values; the same layout is repeated in cs_axis_nkn.
		/// </summary>
		public fixed float m_s[256*1*1];
	}
}
