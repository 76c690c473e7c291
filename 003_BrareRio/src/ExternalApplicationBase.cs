using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.UI;

namespace BrareRio
{
  /// <summary>
  /// Base of the add-in applications Revit starts: keeps the controlled application and the
  /// add-in's folder, and runs subOnStartup.
  /// </summary>
  public abstract class ExternalApplicationBase : IExternalApplication
  {
    /// <summary>The version number of the running Revit, e.g. "2023".</summary>
    public static string m_RevitVersion = string.Empty;

    protected UIControlledApplication RevitUiApplication { get; private set; }

    /// <summary>The folder of the derived add-in's assembly.</summary>
    protected string BasePath
    {
      get { return Path.GetDirectoryName(GetType().Assembly.Location); }
    }

    public Result OnStartup(UIControlledApplication application)
    {
      RevitUiApplication = application;
      m_RevitVersion = application.ControlledApplication.VersionNumber;
      try
      {
        return subOnStartup();
      }
      catch (Exception ex)
      {
        Application.Instance.logError(string.Format("{0}.OnStartup() failed.", GetType().FullName), ex);
        return Result.Failed;
      }
    }

    public Result OnShutdown(UIControlledApplication application)
    {
      return subOnShutdown();
    }

    protected abstract Result subOnStartup();

    protected virtual Result subOnShutdown()
    {
      return Result.Succeeded;
    }

    /// <summary>Lets assemblies that are not found otherwise be loaded from the given folder.</summary>
    protected static void registerAssemblyResolver(string path)
    {
      AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
      {
        string file = Path.Combine(path, new AssemblyName(args.Name).Name + ".dll");
        return File.Exists(file) ? Assembly.LoadFrom(file) : null;
      };
    }
  }
}
