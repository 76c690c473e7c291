/*
 * Registers a Revit command with manual transaction mode whose execute step reports Succeeded
 * without touching the document; its Loaded handler is empty.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Analysis
{
  [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
  public class BuildingManagerVisualizeGraph : AnalysisCommand
  {
    private DockPanel dockpanel = new DockPanel();

    #region Command implementation

    // Execute command
    protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
    {
      return Autodesk.Revit.UI.Result.Succeeded;
    }
    #endregion

    #region Dialogue internals
    void Win_Loaded(object sender, RoutedEventArgs e)
    {
    }
    #endregion
  }
}
