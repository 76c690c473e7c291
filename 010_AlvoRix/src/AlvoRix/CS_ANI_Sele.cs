using System.Runtime.InteropServices;
namespace AlvoRix
{
    ///<summary>
    ///variable to get the struct from brarerio
    ///</summary>
    [StructLayout(LayoutKind.Sequential)]
	public struct cs_ani_sele
	{
		/// <summary>
		/// Six plain ints and no fixed buffers, so this struct needs no unsafe context.
		/// </summary>
		public int m_sele;
		public int m_igrp;
		public int m_nsel;
		public int m_etyp;
		public int m_from;
		public int m_to;
	}
}
