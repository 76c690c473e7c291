/*
 * An int m_id, two floats m_xa and m_xe, then m_pval, an inline block of eight floats.
 */
namespace AlvoRix
{
    public struct cs_lc_lpo3
    {
        public int m_id;

        public float m_xa;

        public float m_xe;

        public cs_lc_lpo3.PvalBuffer m_pval;

        /// <summary>
        /// 32 / 4 = 8 floats, twice the m_pval block in cs_lc_lpo2.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=32), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct PvalBuffer
        {
            public float FixedElementField;
        }
    }
}
