using System;
using Autodesk.Revit.DB;

namespace BrareRio
{
  /// <summary>
  /// The analysis and design add-in as an ApplicationPlugin: its install folder and the folder of
  /// the analysis programs it starts.
  /// </summary>
  public sealed class Plugin : ApplicationPlugin
  {
    private static Plugin s_instance;

    private Plugin()
      : base(new AddInId(new Guid("5D1E7A3B-7A61-4C1A-9F0E-3B2C1A0D9E41")), "BrareRio Analysis", 1)
    {
    }

    public static Plugin instance()
    {
      if (s_instance == null)
        s_instance = new Plugin();
      return s_instance;
    }

    /// <summary>
    /// Folder of the analysis programs (sps, wingraf, ted ...): the setting "AnalysisExecutablePath"
    /// of the add-in, else the add-in's own folder.
    /// </summary>
    public string GetAnalysisExecutablePath()
    {
      string path = Registry.readBrarerioConfigurationKey(ResourceProvider.RevitAddin.AnalysisAndDesign, "AnalysisExecutablePath");
      return string.IsNullOrWhiteSpace(path) || path == "-1" ? BasePath : path;
    }
  }
}
