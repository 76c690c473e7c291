/*
 * Four int fields followed by two inline blocks, m_name with four ints and m_val with ninety-nine
 * floats, all stored by value for 16 + 16 + 396 = 428 bytes in all.
 */
namespace AlvoRix
{
    public struct cs_lc_eval
    {
        public int m_id;

        public int m_lref;

        public int m_ltyp;

        public int m_leig;

        public cs_lc_eval.NameBuffer m_name;

        public cs_lc_eval.ValBuffer m_val;

        /// <summary>
        /// 16 bytes of 4-byte ints gives four elements; only element zero has a field name.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct NameBuffer
        {
            public int FixedElementField;
        }

        /// <summary>
        /// 396 / 4 = 99 floats, most of the struct's size, reached by offset from
        /// FixedElementField.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=396), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct ValBuffer
        {
            public float FixedElementField;
        }
    }
}
