/*
 * An int m_n paired with a float m_f, nested by value inside cs_lc_lres.
 */
namespace AlvoRix
{
    public struct cs_lc_lres_lc
    {
        public int m_n;

        public float m_f;
    }
}
