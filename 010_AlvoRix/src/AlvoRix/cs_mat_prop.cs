namespace AlvoRix
{
    /// <summary>
    /// General material properties (key 1/material, record id 1, m_type below 1000).
    /// </summary>
    public struct cs_mat_cons
    {
        public int m_id;
        public int m_type;
    }

    /// <summary>
    /// Concrete properties (record id 1, m_type 1000 to 1999).
    /// </summary>
    public struct cs_mat_conc
    {
        public int m_id;
        public int m_type;
    }

    /// <summary>
    /// Steel properties (record id 1, m_type 2000 to 2999).
    /// </summary>
    public struct cs_mat_stee
    {
        public int m_id;
        public int m_type;
    }
}
