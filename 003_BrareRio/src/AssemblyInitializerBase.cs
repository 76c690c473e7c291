using System;
using Autodesk.Revit.UI;

namespace BrareRio
{
  /// <summary>
  /// Start-up of one BrareRio assembly: the Application runs subOnAssemblyLoaded of each derived
  /// class once, when Revit has started and the assembly is loaded.
  /// </summary>
  public abstract class AssemblyInitializerBase
  {
    protected AssemblyInitializerBase()
    {
    }

    public void onAssemblyLoaded(UIControlledApplication application)
    {
      subOnAssemblyLoaded(application);
    }

    protected abstract void subOnAssemblyLoaded(UIControlledApplication application);
  }
}
