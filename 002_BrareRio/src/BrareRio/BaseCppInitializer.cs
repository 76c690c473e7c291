/*
 * When Revit loads the assembly, this initializer passes two fixed values to the native control
 * call and does nothing more.
 */
using Autodesk.Revit.UI;
using global::BrareRio.Threading;

namespace BrareRio
{
  public class BaseCppInitializer : AssemblyInitializerBase
  {
     private string m_path;

      protected override void subOnAssemblyLoaded(UIControlledApplication application)
      {
        Module1.elbenor_put_ctrl(1032, 2);
      }
  }
}
