/*
 * Mixes int fields, two inline three-int blocks, two floats and an embedded cs_lc_line_lpt of four
 * floats, so assigning the struct copies every part together.
 */
namespace AlvoRix
{
    public struct cs_lc_line
    {
        public int m_kref;

        public int m_nref;

        /// <summary>
        /// m_tref sits between m_nref and m_typ, pushing every later field 12 bytes further in.
        /// </summary>
        public cs_lc_line.TrefBuffer m_tref;

        public int m_typ;

        public cs_lc_line.TxtBuffer m_txt;

        public float m_prz;

        public float m_width;

        public cs_lc_line_lpt m_lpt;

        /// <summary>
        /// 12 bytes holds three 4-byte ints; offsets beyond the third element fall outside the
        /// block.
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
