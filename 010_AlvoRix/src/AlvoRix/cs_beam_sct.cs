namespace AlvoRix
{
  /// <summary>
  /// C++ data type 'cs_beam_sct'
  /// </summary>
  public struct cs_beam_sct
  {
    /// <summary>
    /// Beam ID
    /// </summary>
    public int m_id;
    /// <summary>
    /// Number of points
    /// </summary>
    public int m_nq;
    /// <summary>
    /// Line type point (bottom, center, top …)
    /// </summary>
    public int m_ityp;
    /// <summary>
    /// Line type point (bottom, center, top …)
    /// </summary>
    public int m_itp2;
    /// <summary>
    /// X-term of outline points
    /// </summary>
    public float m_x;
  }

}
