namespace AlvoRix
{
    /// <summary>
    /// System record (key 10/0): the system's title as UTF-16 text.
    /// </summary>
    unsafe public struct cs_syst
    {
        public int m_id;
        public fixed int m_txt[64];
    }

    /// <summary>
    /// Group record (key 11/0): group number and the element type (SystemCdb.ElementCode) it
    /// holds, with the range of element numbers.
    /// </summary>
    public struct cs_grp
    {
        public int m_ng;
        public int m_typ;
        public int m_min;
        public int m_max;
    }
}
