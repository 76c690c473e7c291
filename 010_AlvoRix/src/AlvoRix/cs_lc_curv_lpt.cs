/*
 * Holds four floats, m_p, m_x, m_y, m_z, in declaration order as a plain value type.
 */
namespace AlvoRix
{
    public struct cs_lc_curv_lpt
    {
        public float m_p;

        public float m_x;

        public float m_y;

        public float m_z;
    }
}
