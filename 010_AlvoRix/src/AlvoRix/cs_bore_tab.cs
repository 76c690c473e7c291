namespace AlvoRix
{
  /// <summary>
  /// C++ data type 'cs_bore_tab'
  /// </summary>
  public struct cs_bore_tab
  {
    /// <summary>
    /// bore ID
    /// </summary>
    public int m_id;
    /// <summary>
    /// option for soil parameter input (1 = tables, 2 = standard deviation)
    /// </summary>
    public int m_opt;
    /// <summary>
    /// predefinde soil class for 'AUT' and 'SIA' norm
    /// </summary>
    public int m_class;
    /// <summary>
    /// reduction factor for friction angle (&lt;0, reduce tan, &gt;0, reduce angle)
    /// </summary>
    public float m_facs;
    /// <summary>
    /// fixed size buffer of 10 elements
    /// </summary>
    public unsafe fixed float m_b[10];
  }

}
