namespace AlvoRix
{
    /// <summary>
    /// Prestressing schema (key 4/schema, record id 0): key, material and title (UTF-16 text).
    /// </summary>
    unsafe public struct cs_tend
    {
        public int m_id0;
        public int m_key;
        public int m_id2;
        public fixed int m_txt[32];
    }

    /// <summary>
    /// Tendon properties of a prestressing schema (record id 1): material, duct diameters and
    /// designation (UTF-16 text).
    /// </summary>
    unsafe public struct cs_tend_1
    {
        public int m_id0;
        public int m_mnr;
        public float m_di;
        public float m_da;
        public fixed int m_txt[32];
    }

    /// <summary>
    /// Anchor record of a prestressing schema (record id 2).
    /// </summary>
    public struct cs_tend_2
    {
        public int m_id0;
    }

    /// <summary>
    /// Jack record of a prestressing schema (record id 3).
    /// </summary>
    public struct cs_tend_3
    {
        public int m_id0;
    }
}
