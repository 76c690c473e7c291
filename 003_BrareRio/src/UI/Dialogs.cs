using Autodesk.Revit.UI;

namespace BrareRio.UI
{
  /// <summary>Messages the BrareRio core shows to the user.</summary>
  public static class Dialogs
  {
    public static void WriteAccessDenied(string path)
    {
      TaskDialog.Show("BrareRio", string.Format("No write access to {0}.", path));
    }
  }
}
