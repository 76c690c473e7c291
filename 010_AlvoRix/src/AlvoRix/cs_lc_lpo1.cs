/*
 * An int m_id, a float m_x and m_pval, an inline block of four floats (16 bytes / 4).
 */
namespace AlvoRix
{
    public struct cs_lc_lpo1
    {
        public int m_id;

        public float m_x;

        public cs_lc_lpo1.PvalBuffer m_pval;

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
