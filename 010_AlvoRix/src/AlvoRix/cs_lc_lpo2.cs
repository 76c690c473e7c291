/*
 * An int m_id, two floats m_xa and m_xe, then m_pval, an inline block of four floats (16 / 4).
 */
namespace AlvoRix
{
    public struct cs_lc_lpo2
    {
        public int m_id;

        public float m_xa;

        public float m_xe;

        public cs_lc_lpo2.PvalBuffer m_pval;

        /// <summary>
        /// Only the first of the four floats is named.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct PvalBuffer
        {
            public float FixedElementField;
        }
    }
}
