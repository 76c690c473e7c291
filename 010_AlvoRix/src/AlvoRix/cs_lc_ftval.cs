/*
 * Holds an int m_id, a float m_tt and m_f, an inline block of seven floats (28 bytes / 4).
 */
namespace AlvoRix
{
    public struct cs_lc_ftval
    {
        public int m_id;

        public float m_tt;

        public cs_lc_ftval.FBuffer m_f;

        /// <summary>
        /// Only the first of the seven floats is named; the rest follow it with no gaps.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=28), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct FBuffer
        {
            public float FixedElementField;
        }
    }
}
