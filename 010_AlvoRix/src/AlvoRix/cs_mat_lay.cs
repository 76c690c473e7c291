/*
 * Three int fields followed by two floats, m_t and m_beta.
 */
namespace AlvoRix
{
    public struct cs_mat_lay
    {
        public int m_id;

        public int m_nm;

        public int m_i_2;

        public float m_t;

        public float m_beta;
    }
}
