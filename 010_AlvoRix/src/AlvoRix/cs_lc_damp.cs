/*
 * Pairs an int m_id with m_d, an inline block of seven floats, so both are copied together
 * whenever the struct is assigned.
 */
namespace AlvoRix
{
    public struct cs_lc_damp
    {
        public int m_id;

        public cs_lc_damp.DBuffer m_d;

        /// <summary>
        /// Size=28 reserves 28 / 4 = 7 contiguous floats, but only the first is named; the other
        /// six are reached only by offset from its address.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=28), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct DBuffer
        {
            public float FixedElementField;
        }
    }
}
