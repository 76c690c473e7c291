/*
 * Three ints, where m_title is a single int rather than a block as in cs_mat, followed by m_rval,
 * an inline block of thirty-two floats.
 */
namespace AlvoRix
{
    public struct cs_mat_cre
    {
        public int m_id;

        public int m_type;

        public int m_title;

        public cs_mat_cre.RvalBuffer m_rval;

        /// <summary>
        /// 128 / 4 = 32 floats.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=128), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct RvalBuffer
        {
            public float FixedElementField;
        }
    }
}
