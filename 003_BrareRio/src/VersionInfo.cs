using System;

namespace BrareRio
{
  /// <summary>The add-in and data format version stored in a project by ApplicationPlugin.</summary>
  [Serializable]
  public class VersionInfo
  {
    public string AssemblyVersionString { get; set; } = string.Empty;
    public int FormatVersion { get; set; }
  }
}
