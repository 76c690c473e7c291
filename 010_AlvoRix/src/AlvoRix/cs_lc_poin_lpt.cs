/*
 * Four floats, m_p, m_x, m_y, m_z, embedded by value in cs_lc_poin.
 */
namespace AlvoRix
{
    public struct cs_lc_poin_lpt
    {
        public float m_p;

        public float m_x;

        public float m_y;

        public float m_z;
    }
}
