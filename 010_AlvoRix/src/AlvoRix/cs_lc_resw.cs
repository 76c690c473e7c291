/*
 * An int m_typ and seven floats, then two inline blocks: m_res with nine floats and m_title with
 * seventeen ints.
 */
namespace AlvoRix
{
    public struct cs_lc_resw
    {
        public int m_typ;

        public float m_sint;

        public float m_a1;

        public float m_a2;

        public float m_a3;

        public float m_b;

        public float m_c;

        public float m_d;

        public cs_lc_resw.ResBuffer m_res;

        public cs_lc_resw.TitleBuffer m_title;

        /// <summary>
        /// 36 / 4 = 9 floats; only the first is named.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=36), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct ResBuffer
        {
            public float FixedElementField;
        }

        /// <summary>
        /// 68 / 4 = 17 ints, the same size as the title blocks in cs_lc_resp and cs_mat.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=68), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct TitleBuffer
        {
            public int FixedElementField;
        }
    }
}
