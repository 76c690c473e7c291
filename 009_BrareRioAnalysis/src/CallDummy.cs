namespace BrareRio.Analysis
{
    /// <summary>
    /// Dummy command to kill presence of ExternalCommand assemblies on exit without having caused problems
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.ReadOnly)]
    public class CallDummy : NoLicCommand
    {
        protected override Autodesk.Revit.UI.Result subExecute(Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // Does no work and always succeeds, so running it changes neither the document nor any
            // file.
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
