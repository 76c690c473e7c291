/*
 * Three ints and three floats followed by two inline float blocks, m_k and m_kloc, each six floats
 * long.
 */
namespace AlvoRix
{
    public struct cs_mat_hyd
    {
        public int m_id;

        public int m_t;

        public int m_type;

        public float m_d;

        public float m_c;

        public float m_n;

        public cs_mat_hyd.KBuffer m_k;

        public cs_mat_hyd.KlocBuffer m_kloc;

        /// <summary>
        /// 24 / 4 = 6 floats.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct KBuffer
        {
            public float FixedElementField;
        }

        /// <summary>
        /// Same six-float size as KBuffer, placed directly after it.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct KlocBuffer
        {
            public float FixedElementField;
        }
    }
}
