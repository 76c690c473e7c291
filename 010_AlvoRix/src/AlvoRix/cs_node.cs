namespace AlvoRix
{
    /// <summary>
    /// Node record (key 20/0): node number and global coordinates.
    /// </summary>
    unsafe public struct cs_node
    {
        public int m_nr;
        public fixed float m_xyz[3];
    }

    /// <summary>
    /// Nodal displacements and support reactions of one node (key 24/load case).
    /// </summary>
    public struct cs_n_disp
    {
        public int m_nr;
        public float m_ux;
        public float m_uy;
        public float m_uz;
        public float m_urx;
        public float m_ury;
        public float m_urz;
        public float m_urb;
        public float m_px;
        public float m_py;
        public float m_pz;
        public float m_mx;
        public float m_my;
        public float m_mz;
        public float m_mb;
    }
}
