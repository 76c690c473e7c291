namespace AlvoRix
{
  /// <summary>
  /// C++ data type 'cs_bore_tad'
  /// </summary>
  public struct cs_bore_tad
  {
    /// <summary>
    /// material ID
    /// </summary>
    public int m_id;
    /// <summary>
    /// soil layer 1
    /// </summary>
    public int m_i_1;
    /// <summary>
    /// soil layer 2
    /// </summary>
    public int m_i_2;
    /// <summary>
    /// thickness of soil layer 2
    /// </summary>
    public float m_d;
    /// <summary>
    /// standard deviation of input variables
    /// </summary>
    public unsafe fixed float m_sigd[10];
  }

}
