/*
 * Sequential-layout structs with inline fixed arrays, giving a fixed memory image;
 * cs_act_rule_scom sits by value inside cs_act_rule.
 */
using System;
using System.Runtime.InteropServices;
namespace AlvoRix
{
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>
    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_act_rule
	{
		public Int32 m_num;
		public Int32 m_act;
		public fixed Int32 m_lfm[2];
		public Int32 m_kwerg;
		public Int32 m_from;
		public Int32 m_to;
		public Int32 m_inc;
		public Int32 m_tid;
		public Int32 m_comb;
		public cs_act_rule_scom m_scom;
		/// <summary>
		/// Holds 33 Int32 values inline (132 bytes), so resizing this array or moving any field
		/// changes the layout.
		/// </summary>
		public fixed Int32 m_txt[33];
	}
	[StructLayout(LayoutKind.Sequential)]
	public struct cs_act_rule_scom
	{
		public Int32 m_ind;
		public float m_fak;
		public Int32 m_bez;
	}
}
