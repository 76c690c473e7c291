/*
 * Three int fields followed by m_title, an inline block of seventeen ints.
 */
namespace AlvoRix
{
    public struct cs_mat
    {
        public int m_id;

        public int m_type;

        public int m_class;

        public cs_mat.TitleBuffer m_title;

        /// <summary>
        /// 68 / 4 = 17 ints; only element zero is named.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=68), System.Runtime.CompilerServices.UnsafeValueType()]
        public struct TitleBuffer
        {
            public int FixedElementField;
        }
    }
}
