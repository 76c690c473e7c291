/*
 * Runs a structural stability check by generating a temporary FEA model next to the main system
 * file. It first requires a successful database initialization and a valid main system path. It
 * then configures generation with only the system-generation and stability-check tasks enabled.
 * After generation it shows either the collected failure messages or a no-errors notice. Its
 * finally block deletes the temporary model files whether generation succeeded, was cancelled or
 * threw. An outer catch logs any other exception and returns Failed.
 */
using System;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Revit.Supplements;
using BrareRio.Threading;

using Application = Autodesk.Revit.ApplicationServices.Application;

namespace BrareRio.Analysis
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class SystemStabilityCheckCmd : AnalysisCommand
    {
        protected override Autodesk.Revit.UI.Result subExecute(ExternalCommandData cmdData, ref String message, ElementSet element_set )
        {
            UIDocument uidoc = cmdData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            try
            {
                // If initialization does not return true, the user is warned and no model is
                // generated.
                if (ExportInitializer.InitDatabase(doc) != true)
                {
                    MessageBox.warning("FEAX_ALERT_SYSTEM_NOT_PROPERLY_EXPORTED");
                    return Autodesk.Revit.UI.Result.Failed;
                }

                Autodesk.Revit.UI.Result returnValue = Autodesk.Revit.UI.Result.Succeeded;

                string elbenorFile = BrareRio.Application.Instance.MainSystemPathName(doc);

                if (CheckAndNotify.IsInvalidPathName(elbenorFile))
                {
                    return Autodesk.Revit.UI.Result.Failed;
                }

                // Example: for a elbenorFile of C:\p\House.elbenor, the temporary project is
                // House_tmp_check in C:\p.
                string projectName = System.IO.Path.GetFileNameWithoutExtension(elbenorFile);
                string directoryName = string.Empty;
                directoryName = System.IO.Path.GetDirectoryName(elbenorFile);

                // create the name of the temporary FEM model
                projectName += "_tmp_check";
                string databasePath = System.IO.Path.Combine(directoryName, projectName);

                try
                {
                    BuildingManagerCheckModelCtrlData bmCheckModelCtrlData = new BuildingManagerCheckModelCtrlData();

                    // Clearing first means the CountMessages check at 346 sees only the failures
                    // from this generation.
                    FailureHandler.ClearMessages();

                    RevitProcess.instance().setBusyCursor();

                    // Loads, calculation, dead-load case and load-combination export are switched
                    // off; the mesh is triangular with a manual density of 10 m, which m2ft
                    // converts to feet.
                    SystemGenerateData systemGenerateData = new SystemGenerateData(new SystemGenerateData.ViewDependentData
                    {
                        TaskGenerateSystem = true,
                        TaskApplyLoads = false,
                        TaskCalculate = false,
                        IsEnableDeadLoadCase = false,
                        IsProcessImmediately = true,
                        IsExportLoadCombinations = false,
                        TaskSystemStabilityCheck = true,
                        MeshDetermine = SystemGenerateData.MeshDetermineEnum.MeshDetermineManually,
                        MeshElementType = SystemGenerateData.MeshElementTypeEnum.TriangularElement,
                        MeshDensity = Utils.Units.m2ft(10.0),
                        MeshRefinementEdges = 0.0,
                        MeshRefinementPoints = 0.0,
                    });

                    systemGenerateData.ProjectName = projectName;
                    systemGenerateData.MainSystemDirectory = directoryName;

                    systemGenerateData.CloseSPSDialog = true;
                    systemGenerateData.IsExperimentalEnabled = BrareRio.Registry.isExperimentalModeEnabled(@"Software\BrareRio\FEAX");

                    // A false result returns Cancelled, but the finally block below still removes
                    // the temporary files.
                    if (!SystemGenerateWorker.Generate3DFEAModel(doc, systemGenerateData))
                    {
                        return Autodesk.Revit.UI.Result.Cancelled;
                    }


                    if (FailureHandler.CountMessages() > 0)
                    {
                        FailureHandler.TreatFailures(uidoc);
                    }
                    else
                    {
                        MessageBox.notification("STR_COMMAND_ANALYTICAL_CHECK", LocalResources.Instance.GetString("MOD_CHECK_MSG_NO_ERRORS_DETECTED") + new string(' ', 20));
                    }
                }
                catch (Exception e)
                {
                    // An exception here is asserted and turned into Failed, and cleanup still
                    // runs.
                    BrareRio.Debug.rvt_assert(false, e.Message);
                    returnValue = Autodesk.Revit.UI.Result.Failed;
                }
                finally
                {
                    // delete all files that include this temporary project name
                    string[] files = System.IO.Directory.GetFiles(directoryName, projectName + ".*");
                    files.ForEach(s => System.IO.File.Delete(s));

                    files = System.IO.Directory.GetFiles(directoryName, projectName + "_*.*");
                    files.ForEach(s => System.IO.File.Delete(s));
                }

                return returnValue;
            }
            catch (Exception excep)
            {
                // This outer handler catches errors from initialization, path handling and the
                // file cleanup in the finally block.
                string msg = String.Format("Exception: {0}\nSource: {1}\nTrace: {2}", excep.Message, excep.Source, excep.StackTrace);
                BrareRio.Debug.rvt_assert(false, msg);
                BrareRio.Application.Instance.logError(msg);

                return Autodesk.Revit.UI.Result.Failed;
            }
        }
    }
}
