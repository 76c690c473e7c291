/*
 * Eight int fields and two floats lead into two inline float blocks, m_psc with two floats and
 * m_xpos with sixty-four, all stored by value.
 */
namespace AlvoRix
{
    public struct cs_lc_lpos
    {
        public int m_id;

        public int m_case;

        public int m_ref;

        public int m_sub;

        public int m_kw;

        public int m_ipos;

        public int m_nrel;

        public int m_lftg;

        public float m_xabs;

        public float m_yex;

        public cs_lc_lpos.PscBuffer m_psc;

        public cs_lc_lpos.XposBuffer m_xpos;

        /// <summary>
        /// Size=8 gives exactly two floats.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct PscBuffer
        {
            public float FixedElementField;
        }

        /// <summary>
        /// 256 / 4 = 64 floats, the largest part of the struct, reached by offset from the first
        /// element.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=256), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct XposBuffer
        {
            public float FixedElementField;
        }
    }
}
