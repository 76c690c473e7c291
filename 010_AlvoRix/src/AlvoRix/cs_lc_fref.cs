/*
 * Holds an int m_id, a float m_tt and m_f, an inline block of only two floats (8 bytes / 4).
 */
namespace AlvoRix
{
    public struct cs_lc_fref
    {
        public int m_id;

        public float m_tt;

        public cs_lc_fref.FBuffer m_f;

        /// <summary>
        /// Size=8 leaves room for exactly two floats, fewer than the seven-float m_f blocks in the
        /// sibling structs.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct FBuffer
        {
            public float FixedElementField;
        }
    }
}
