using System;

namespace BrareRio
{
  /// <summary>The add-in and data format version stored in a project by ApplicationPlugin.</summary>
  [Serializable]
  public struct VersionInfo
  {
    public string AssemblyVersionString { get; set; }
    public int FormatVersion { get; set; }
  }
}
