namespace AlvoRix
{
  /// <summary>
  /// C++ data type 'cs_bore'
  /// </summary>
  public struct cs_bore
  {
    /// <summary>
    /// Block number id
    /// </summary>
    public int m_id;
    /// <summary>
    /// x-coordinate of first point on level axis
    /// </summary>
    public float m_x;
    /// <summary>
    /// y-coordinate of first point on level axis
    /// </summary>
    public float m_y;
    /// <summary>
    /// z-coordinate of first point on level axis
    /// </summary>
    public float m_z;
    /// <summary>
    /// x-direction of level axis
    /// </summary>
    public float m_dx;
    /// <summary>
    /// y-direction of level axis
    /// </summary>
    public float m_dy;
    /// <summary>
    /// z-direction of level axis
    /// </summary>
    public float m_dz;
    /// <summary>
    /// angle of plane normal to reference axis
    /// </summary>
    public float m_alf;
    /// <summary>
    /// lower groundwater level
    /// </summary>
    public float m_hgwl;
    /// <summary>
    /// upper groundwater level
    /// </summary>
    public float m_hgwh;
    /// <summary>
    /// fixed size buffer of 6 elements
    /// </summary>
    public unsafe fixed float m_i_10[6];
    /// <summary>
    /// units of coordinates
    /// </summary>
    public unsafe fixed int m_text[17];
  }

}
