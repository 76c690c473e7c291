	/*
	 * Runs the results import. It checks that the document has been saved, shows the import dialog
	 * owned by the main application window, validates the chosen configuration and collects the
	 * selected linear and surface elements. Each requested import kind is then imported in its own
	 * transaction: analysis as nodal results and design as element results. The data file is
	 * opened either at the main system path or at the picked source. A failure in one kind is
	 * logged and the loop moves on to the next.
	 */
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using System.IO;
	using System.Windows;
	using System.Windows.Controls;

    using System.Windows.Interop;

    using BrareRio.Analysis;
    using BrareRio.Analysis.Import.Dialogs;
	using BrareRio.DB;
	using BrareRio.Revit;
	using BrareRio.Revit.Reinforcement;
using System.Diagnostics;
using static BrareRio.Analysis.Import.Dialogs.ImportResultsWindow;
using System.Linq.Expressions;

	using Autodesk.Revit.Attributes;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.DB.Structure;
	using Autodesk.Revit.DB.ResultsBuilder;
	using Autodesk.Revit.UI;


	namespace BrareRio.Analysis.Import
	{
    [ExternalCommandBase.HelpResource(c_defaultHelpRoot + "en/analysis_and_design/cmdref/interfaces/fea_import.html", "en", true, ExternalCommandBase.HelpResourceAttribute.HelpResourceType.Link)]
    [Transaction(TransactionMode.Manual)]
        [Regeneration(RegenerationOption.Manual)]
        public class ResultsImportAllCommand : FeaxCommand
    {
        private const string c_defaultHelpRoot = "http://www.docs.example/documentation/2021/";

        /// <summary>
        /// Kept across command runs; the main window handle is read from the current process only
        /// on the first run.
        /// </summary>
        private static WindowHandle m_hWndRevit = null;
        private static Dictionary<string, List<FileCdb>> st_subsystems = new Dictionary<string, List<FileCdb>>();

        protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Result retVal = Result.Succeeded;
                SelectionManager _CdbSelection = null;

                {
                    var doc = revit.Application.ActiveUIDocument.Document;
                    ResourceProvider resProvider = BrareRio.ResourceProvider.create("BrareRio.Analysis.Import.Properties.Resources", this.GetType().Assembly, ResourceProvider.RevitAddin.Import);
					// checks
					if (String.IsNullOrEmpty(doc.PathName))
					{
						// An unsaved document has an empty PathName, so the command stops with
						// Failed before showing any dialog.
						BrareRio.Revit.Common.showWarningMsg("Project not saved", "Cdb Selection Manager", "No related BrareRio databases were found", "");
						return Result.Failed;
					}
					Dictionary<ImportResultsWindow.ImportType, ImportConfigData> configDict = null;
					if (m_hWndRevit is null)
					{
						Process currentProcess = Process.GetCurrentProcess();
						IntPtr hwnd = currentProcess.MainWindowHandle;
						m_hWndRevit = new WindowHandle(hwnd);
					}

					using (ImportResultsWindow importDialog = new ImportResultsWindow(revit))
					{
						// Assign main thread window to prevent modal dialog issues.
						var helper = new WindowInteropHelper(importDialog.Window);
						helper.Owner = m_hWndRevit.Handle;
						// Show Import Dialog.
						bool? dlgResult = false;
						// Repeats ShowDialog while it has not returned true and the window is
						// still open; on true the data are read and checked, and a failed check
						// shows a message matched to the error code and ends the command as
						// Cancelled.
						while (!(bool)dlgResult && !importDialog.Window.IsClosed)
						{
							dlgResult = importDialog.Window.ShowDialog();
							if ((bool)dlgResult)
							{
								configDict = importDialog.getData();
								ImportErrorCode eOutCode;
								if (!importDialog.checkData(configDict, out eOutCode))
								{
									if(eOutCode== ImportErrorCode.PartialResults)
									{
										BrareRio.Revit.Common.showWarningMsg(resProvider.GetString("SAI_SS_MODIFIED"), resProvider.GetString("SAI_DLG_CMD_IMPORT"),
											resProvider.GetString("SAI_SS_MODIFIED_CONTENT"));
									}
									else if(eOutCode == ImportErrorCode.NoResults)
									{
										BrareRio.Revit.Common.showWarningMsg(resProvider.GetString("SAI_NO_RES_FOUND"), resProvider.GetString("SAI_DLG_CMD_IMPORT"),
											resProvider.GetString("SAI_NO_RES_FOUND_CONTENT"));
									}
									else
									{
										BrareRio.Revit.Common.showErrorMsg(resProvider.GetString("SAI_PARAMETERS_ERROR"), resProvider.GetString("SAI_DLG_CMD_IMPORT"));
									}
									return Result.Cancelled;
								}
								// Only a dialog accepted with valid data sets the selection, so a
								// null selection below means the dialog was closed without
								// accepting.
								_CdbSelection = importDialog.Selection;
								break;
							}
						}
					}

					if (_CdbSelection is null)
                    {
                        // user cancel dialog.
                        return retVal;
                    }

					if (!_CdbSelection.HasLinearItems && !_CdbSelection.HasSurfaceItems)
					{
						BrareRio.Revit.Common.showWarningMsg(resProvider.GetString("SAI_NO_SELECTION"), resProvider.GetString("SAI_DLG_CMD_IMPORT"),
							resProvider.GetString("SAI_NO_SELECTION_CONTENT"));
						// An empty selection is reported to the user but still returns Succeeded,
						// like a cancelled dialog.
						return retVal;
					}

					Dictionary<ImportResultsWindow.ImportType, ResultsPackageTypes> _Types = new Dictionary<ImportResultsWindow.ImportType, ResultsPackageTypes>();
                    // Each kind is imported only when its config asks for creation; e.g. with only
                    // Design enabled, the loop below runs once, with ElementResults.
                    if(configDict[ImportResultsWindow.ImportType.Analysis].m_create)
                    {
						_Types[ImportResultsWindow.ImportType.Analysis]= ResultsPackageTypes.Nodal;
					}
					if (configDict[ImportResultsWindow.ImportType.Design].m_create)
					{
						_Types[ImportResultsWindow.ImportType.Design] = ResultsPackageTypes.ElementResults;
					}

					FeaxProjectCommonSettings settings = new FeaxProjectCommonSettings();
					settings.ReadFromDocument(this.RevitDocument);
					// The coordinate system is read once from the project settings and passed to
					// every InitCdb call.
					CoordinateSystemType systemPart = settings.CoordinateSystemType;
					foreach (KeyValuePair<ImportResultsWindow.ImportType, ResultsPackageTypes> importPair in _Types)
					{
						try
						{
							using (Transaction transAction = new Transaction(revit.Application.ActiveUIDocument.Document, "External Tool"))
							{
								transAction.Start("Import Results from cdb.");
								// Surface items come before linear items in the element list
								// handed to the package, which also gets metric units and this
								// kind's config.
								using (ResultsPackageCdb resCdb = new ResultsPackageCdb(doc, _CdbSelection.SurfaceItems.Concat(_CdbSelection.LinearItems).ToList<Element>(), importPair.Value, UnitsSystem.Metric, configDict[importPair.Key]))
								{
									var cdbType = configDict[importPair.Key].m_typeCdb;

									bool isValidCdb = resCdb.IsValid;

									switch (cdbType)
									{
										case CdbSelectionManager.selectionType.currentCdb:
											{
												// For the current data file, the main system path
												// has its extension replaced with .cdb; InitCdb runs
												// only if the package was already valid.
												var path = System.IO.Path.ChangeExtension(BrareRio.Application.Instance.MainSystemPathName(), ".cdb");
												isValidCdb = isValidCdb && resCdb.InitCdb(path, systemPart);
												break;
											}
										case CdbSelectionManager.selectionType.pickCdb:
											{
												isValidCdb = isValidCdb && resCdb.InitCdb(configDict[importPair.Key].m_sourceName, systemPart);
												break;
											}
										default:
											{
												Debug.rvt_assert(false, "Cdb selected is invalid.");
												BrareRio.Application.Instance.logError("Cdb selected is invalid.");
												// An unknown selection type ends the whole command
												// as Cancelled from inside the transaction, which is
												// left uncommitted.
												return Result.Cancelled;
											}
									}

									if (isValidCdb)
									{
										ResultsPackage node = resCdb.CreateResultsPackage();
										Debug.rvt_assert(node != null, "Error creating Results package!");
									}
									else
									{
										BrareRio.Application.Instance.logMessage("Results import: failed on init CDB.");
									}
								}
								// The transaction is committed even when initialisation failed and
								// no package was created.
								transAction.Commit();
							}
						}
						catch (Exception excepInner)
						{
							// Caught per kind so that an error importing analysis results does not
							// stop the design import.
							Debug.rvt_assert(false, excepInner.Message);
							BrareRio.Application.Instance.logError(excepInner.Message + '\n' + excepInner.StackTrace);
						}
					}
				}
				return retVal;
            }
            catch (Exception excep)
            {
                Debug.rvt_assert(false, excep.Message);
                // A cancelled operation counts as Succeeded; any other unhandled exception makes
                // the command Failed.
                if (excep is Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    return Result.Succeeded;
                }
                return Result.Failed;
            }
        }
    }

    // An external command for Revit to import results
    // design and analysis results from cdb file.
    [Transaction(TransactionMode.Manual)]
    public abstract class ResultsImportSilent : FeaxCommand
    {
    }
}
