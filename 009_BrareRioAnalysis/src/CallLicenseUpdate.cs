/*
 * Ribbon command that opens the license update wizard. A false result from StartLicenseUpdate is
 * reported to Revit as Cancelled rather than Failed, so a declined update does not count as an
 * error.
 */
namespace BrareRio.Analysis
{
    /// <summary>
    /// Command to call the licence update wizard from the ribbon
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.ReadOnly)]
    public class CallLicenseUpdate : NoLicCommand
    {
        protected override Autodesk.Revit.UI.Result subExecute(Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            bool success = Revit.LicenseManagerBrareRio.StartLicenseUpdate();
            if (!success)
                return Autodesk.Revit.UI.Result.Cancelled;

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
