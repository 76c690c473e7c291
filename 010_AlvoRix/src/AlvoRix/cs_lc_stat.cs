/*
 * An int m_id followed by four floats, m_mean, m_max, m_min and m_sdev.
 */
namespace AlvoRix
{
    public struct cs_lc_stat
    {
        public int m_id;

        public float m_mean;

        public float m_max;

        public float m_min;

        public float m_sdev;
    }
}
