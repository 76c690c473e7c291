namespace AlvoRix
{
    /// <summary>
    /// System record (key 10/0): the system type, the system's title as UTF-16 text (128
    /// characters), the group divisor and the gravity axis (0: +Y, 1: +Z); the layout
    /// BrarerioSystem (004) reads too.
    /// </summary>
    unsafe public struct cs_syst
    {
        public int m_id;
        public fixed int m_txt[64];
        public int m_ngrp;
        public int m_grav;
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
