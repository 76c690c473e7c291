/*
 * An int m_id, three floats and an embedded cs_lc_wrou_r of four floats.
 */
namespace AlvoRix
{
    public struct cs_lc_wrou
    {
        public int m_id;

        public float m_i_1;

        public float m_i_2;

        public float m_dsea;

        public cs_lc_wrou_r m_r;
    }
}
