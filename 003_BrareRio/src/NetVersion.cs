namespace BrareRio
{
  /// <summary>Installed .NET Framework releases, as Registry.GetNetVersion tells them.</summary>
  public enum NetVersion
  {
    Undefined,
    NET45,
    NET451,
    NET452,
    NET46,
    NET461,
    NET462,
    NET47,
    NET471,
    NET472
  }
}
