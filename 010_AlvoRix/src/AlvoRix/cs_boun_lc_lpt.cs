namespace AlvoRix
{
  /// <summary>
  /// C++ data type 'cs_boun_lc_lpt'
  /// </summary>
  public struct cs_boun_lc_lpt
  {
    /// <summary>
    /// no. of parameters
    /// </summary>
    public int m_n;
    /// <summary>
    /// value of parameter(action of a unit load, etc.)
    /// </summary>
    public float m_p;
  }

}
