using System.Windows;

using RvtUI = Autodesk.Revit.UI;

namespace BrareRio.Revit.Supplements
{
  /// <summary>
  /// The dialog that lists a <see cref="FailureReportData"/> to the user; it shows the report it
  /// is given.
  /// </summary>
  public class FailureReportDlg : Window
  {
    public FailureReportDlg( RvtUI.UIDocument uiDoc, FailureReportData reportData ) {
      DataContext = reportData;
    }
  }
}
