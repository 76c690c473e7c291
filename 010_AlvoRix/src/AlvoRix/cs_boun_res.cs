namespace AlvoRix
{
  /// <summary>
  /// C++ data type 'cs_boun_res'
  /// </summary>
  public struct cs_boun_res
  {
    /// <summary>
    /// number of the first load case
    /// </summary>
    public int m_nr;
    /// <summary>
    /// (maximal) number of load cases
    /// </summary>
    public int m_nk;
    /// <summary>
    /// reaction force in x-direction
    /// </summary>
    public float m_px;
    /// <summary>
    /// reaction force in y-direction
    /// </summary>
    public float m_py;
    /// <summary>
    /// reaction force in z-direction
    /// </summary>
    public float m_pz;
    /// <summary>
    /// torsional reaction moment
    /// </summary>
    public float m_mn;
  }

}
