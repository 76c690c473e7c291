/*
 * Four floats nested by value as m_r inside cs_lc_wrou.
 */
namespace AlvoRix
{
    public struct cs_lc_wrou_r
    {
        public float m_d;

        public float m_r;

        public float m_dh;

        public float m_hh;
    }
}
