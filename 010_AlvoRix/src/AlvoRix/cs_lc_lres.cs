/*
 * Four ints and a float followed by an embedded cs_lc_lres_lc carrying an int and a float.
 */
namespace AlvoRix
{
    public struct cs_lc_lres
    {
        public int m_id;

        public int m_kw;

        public int m_ipos;

        public int m_nrel;

        public float m_xabs;

        public cs_lc_lres_lc m_lc;
    }
}
