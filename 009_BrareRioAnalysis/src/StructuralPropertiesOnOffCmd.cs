using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Ribbon command StructuralProperties: shows the structural properties palette when it is
    /// hidden and hides it when it is shown; the button's check image follows.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class StructuralPropertiesOnOffCmd : NoLicCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            bool shown = AnalysisDesignBrowserOnOffCmd.TogglePane(cmdData.Application, PropertyPalettePage.PaneId);
            RevitRibbonHelper.setStructuralPropertiesButtonHooked(shown, cmdData.Application);
            return Result.Succeeded;
        }
    }
}
