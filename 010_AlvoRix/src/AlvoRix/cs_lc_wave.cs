/*
 * Three ints, four floats, a three-float m_dir block, four more floats and a fifteen-float m_par
 * block, all stored inline in declaration order.
 */
namespace AlvoRix
{
    public struct cs_lc_wave
    {
        public int m_id;

        public int m_typ;

        public int m_nf;

        public float m_h;

        public float m_t;

        public float m_d;

        public float m_swl;

        public cs_lc_wave.DirBuffer m_dir;

        public float m_uc;

        public float m_alf;

        public float m_rho;

        public float m_l;

        public cs_lc_wave.ParBuffer m_par;

        /// <summary>
        /// 12 / 4 = 3 floats.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=12), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct DirBuffer
        {
            public float FixedElementField;
        }

        /// <summary>
        /// 60 / 4 = 15 floats; only the first is named.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=60), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct ParBuffer
        {
            public float FixedElementField;
        }
    }
}
