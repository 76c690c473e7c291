/*
 * Sequential-layout structs whose field order and inline fixed Int32 arrays define a fixed memory
 * image; cs_act_task_scom is embedded by value within cs_act_task.
 */
using System;
using System.Runtime.InteropServices;
namespace AlvoRix
{
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>
    [StructLayout(LayoutKind.Sequential)]
	unsafe public struct cs_act_task
	{
		public Int32 m_ivers;
		public Int32 m_num;
		public Int32 m_act;
		public fixed Int32 m_lfm[2];
		public Int32 m_ksav;
		public Int32 m_kwerg;
		public Int32 m_from;
		public Int32 m_to;
		public Int32 m_inc;
		public Int32 m_tid;
		public float m_x;
		public Int32 m_comb;
		public cs_act_task_scom m_scom;
		public fixed Int32 m_txt[33];
		/// <summary>
		/// Holds 128 Int32 values inline (512 bytes) and comes after m_txt's 132 bytes.
		/// </summary>
		public fixed Int32 m_uform[128];
	}
	[StructLayout(LayoutKind.Sequential)]
	public struct cs_act_task_scom
	{
		public Int32 m_ind;
		public float m_fak;
		public Int32 m_bez;
	}
}
