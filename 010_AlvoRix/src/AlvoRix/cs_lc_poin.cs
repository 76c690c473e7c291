/*
 * Mirrors cs_lc_line field for field, differing only in embedding cs_lc_poin_lpt as its four-float
 * m_lpt.
 */
namespace AlvoRix
{
    public struct cs_lc_poin
    {
        public int m_kref;

        public int m_nref;

        public cs_lc_poin.TrefBuffer m_tref;

        public int m_typ;

        public cs_lc_poin.TxtBuffer m_txt;

        public float m_prz;

        public float m_width;

        public cs_lc_poin_lpt m_lpt;

        /// <summary>
        /// 12 bytes holds three 4-byte ints; only the first is named.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=12), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct TrefBuffer
        {
            public int FixedElementField;
        }

        /// <summary>
        /// Same three-int size as TrefBuffer.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=12), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct TxtBuffer
        {
            public int FixedElementField;
        }
    }
}
