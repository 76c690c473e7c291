/*
 * Six int fields followed by m_title, an inline block of seventeen ints, all held by value in
 * declaration order.
 */
namespace AlvoRix
{
    public struct cs_lc_hist
    {
        public int m_id;

        public int m_idt;

        public int m_idf;

        public int m_nfun;

        public int m_nval;

        public int m_type;

        public cs_lc_hist.TitleBuffer m_title;

        /// <summary>
        /// 68 / 4 = 17 ints; only element zero is named, the others are reached by offset.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=68), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct TitleBuffer
        {
            public int FixedElementField;
        }
    }
}
