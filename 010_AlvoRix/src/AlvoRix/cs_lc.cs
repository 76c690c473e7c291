namespace AlvoRix
{
    /// <summary>
    /// Load case record (key 12/load case number, record id 0): load case type, action kind,
    /// action name and title (both UTF-16 text).
    /// </summary>
    unsafe public struct cs_lc
    {
        public int m_id;
        public int m_typ;
        public int m_act;
        public fixed int m_atxt[8];
        public fixed int m_rtex[32];
    }

    /// <summary>
    /// Reinforcement record of a cross section (key 9/section, record id 20): required
    /// longitudinal area m_as of layer m_lay.
    /// </summary>
    public struct cs_sect_rein
    {
        public int m_id;
        public int m_lay;
        public float m_as;
    }
}
