namespace AlvoRix
{
  /// <summary>
  /// C++ data type 'cs_beam_pif'
  /// </summary>
  public struct cs_beam_pif
  {
    /// <summary>
    /// Load case
    /// </summary>
    public int m_nr;
    /// <summary>
    /// Reduction factor of characteristic value of the load group
    /// </summary>
    public float m_redp;
    /// <summary>
    /// Reduction factor for quasi-permanent part
    /// </summary>
    public float m_reda;
    /// <summary>
    /// Reduction factor of unfavorable part
    /// </summary>
    public float m_redq;
  }

}
