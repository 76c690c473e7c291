namespace BrareRio
{
  /// <summary>Release constants of the BrareRio programs.</summary>
  public static class Definitions
  {
    /// <summary>The major release of the FEA programs, the version key of their settings.</summary>
    public const string FeaMajorRelease = "2023";
  }
}
