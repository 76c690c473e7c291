namespace AlvoRix
{
  /// <summary>
  /// C++ data type 'cs_boun_lc'
  /// </summary>
  public struct cs_boun_lc
  {
    /// <summary>
    /// load case number
    /// </summary>
    public int m_nr;
    /// <summary>
    /// load type of case
    /// </summary>
    public int m_typ;
    /// <summary>
    /// Nested value struct stored inline, so its fields directly follow m_typ.
    /// </summary>
    public cs_boun_lc_lpt m_lpt;
  }

}
