/*
 * An int m_typ, ten floats, a three-int m_zone block, three more floats and a seventeen-int
 * m_title block, all inline and copied together on assignment.
 */
namespace AlvoRix
{
    public struct cs_lc_resp
    {
        public int m_typ;

        public float m_d;

        public float m_sa;

        public float m_sb;

        public float m_smin;

        public float m_tb;

        public float m_tc;

        public float m_td;

        public float m_te;

        public float m_k1;

        public float m_k2;

        /// <summary>
        /// m_zone sits between the two float groups, so m_ag, m_ah and m_av start 12 bytes after
        /// m_k2.
        /// </summary>
        public cs_lc_resp.ZoneBuffer m_zone;

        public float m_ag;

        public float m_ah;

        public float m_av;

        public cs_lc_resp.TitleBuffer m_title;

        /// <summary>
        /// 68 / 4 = 17 ints; only element zero is named.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=68), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct TitleBuffer
        {
            public int FixedElementField;
        }

        /// <summary>
        /// 12 / 4 = 3 ints.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=12), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct ZoneBuffer
        {
            public int FixedElementField;
        }
    }
}
