/*
 * Revit external commands for the PDF export add-in: an About dialog, help, the licensed 3D PDF
 * export, and two license dialogs that show the lock code and the current license state. Each
 * command overrides subExecute from its base class; only the export command also overrides
 * checkLicense. Every subExecute wraps its work in the same try/catch, which maps exceptions to a
 * Revit Result. The export runs in this order: collect element ids, open a transaction, show the
 * settings window, read the saved settings back from the project dictionary, build the PDF, then
 * commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using BrareRio.Revit;
using BrareRio.Revit.Entitlement;
using static BrareRio.ExternalCommandBase;

namespace BrareRio.Rvt2pdf {
	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
	[HelpResource("content/pdfexport/help/en/3dpdf/index.html", "en", true)]
	[HelpResource("content/pdfexport/help/de/3dpdf/index.html", "de", false)]
	class AboutPdfExportCmd : NoLicCommand {
		/// <summary>
		/// Shows the About window modally; the dialog result is not used, so any way of closing it
		/// counts as success.
		/// </summary>
		protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements) {
			try {
				using(System.Windows.Forms.Form dlg = new AboutPdfExport()) {
					System.Windows.Forms.DialogResult dr = dlg.ShowDialog();
				}

				return Result.Succeeded;
			} catch(Exception ex) {
				Debug.rvt_assert(false, ex.Message);
				// The exact-type comparison means only a cancellation exception itself is reported
				// as Succeeded; any subclass of it falls through to Failed.
				if(ex.GetType() == typeof(Autodesk.Revit.Exceptions.OperationCanceledException))
					return Result.Succeeded;

				return Result.Failed;
			}
		}
	}

	/// <summary>
	/// ReadOnly transaction mode, since showing help does not change the document.
	/// </summary>
	[Transaction(TransactionMode.ReadOnly), Regeneration(RegenerationOption.Manual)]
	[HelpResource("content/pdfexport/help/en/3dpdf/index.html", "en", true)]
	[HelpResource("content/pdfexport/help/de/3dpdf/index.html", "de", false)]
	class HelpPdfExportCmd : NoLicCommand {
		protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements) {
			try {
				showHelpForActiveCommand();
				return Result.Succeeded;
			} catch(Exception ex) {
				Debug.rvt_assert(false, ex.Message);
				if(ex.GetType() == typeof(Autodesk.Revit.Exceptions.OperationCanceledException))
					return Result.Succeeded;

				return Result.Failed;
			}
		}
	}


	/// <summary>
	/// The licensed 3D PDF export: the selection, else the elements in the active view, with the
	/// settings chosen in the settings window, into one 3D PDF.
	/// </summary>
	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
	class PdfExportCmd : ExternalCommandBase {
		/// <summary>
		/// The license check passes only when the store check returns Success; any other status
		/// blocks the command and leaves its reason in message.
		/// </summary>
		protected override bool checkLicense(ref string message) {
			return LicenseManagerRvt2pdf.createFor3dPdfExport2017().checkAppStore(ref message) == LicenseManager.LicenseStatus.Success;
		}

		protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements) {
			try {
				Document doc = revit.Application.ActiveUIDocument.Document;
				// Ids are collected before the dialog opens, so the window and the PDF creator
				// both work from the same element set.
				ICollection<ElementIdentifier> ids = new ElementCollector(doc, true).collectElements();
				// The settings window stores the settings and the export makes a temporary view.
				using(var transaction = new Autodesk.Revit.DB.Transaction(doc)) {
					transaction.Start("3D PDF export");
					// Ids that no longer resolve to an element are dropped before the list reaches
					// the window. Returning Cancelled here leaves the using block without Commit,
					// so disposing the transaction rolls back its changes.
					if(SettingsPdfExport.showSettingsDialog(revit.Application.ActiveUIDocument, ids.Select(id => DocumentHelper.getElement(doc, id)).Where(e => e != null).ToList()) != System.Windows.Forms.DialogResult.OK)
						return Result.Cancelled;

					// Reads back the settings the window just stored under this key, so the dialog
					// must run first.
					new ProjectDictionaryAccess(doc).deserializeFromDictionary("BrareRio_Pdf_Export_2018", out Dialog.SettingsData settings);
					bool created = new PdfCreator(ids, doc, settings).create3dPdf();
					// Commit runs even when creation returned false, so changes made during a
					// failed export are kept, and the command reports Failed.
					transaction.Commit();
					return created ? Result.Succeeded : Result.Failed;
				}
			} catch(Exception ex) {
				Debug.rvt_assert(false, ex.Message);
				if(ex.GetType() == typeof(Autodesk.Revit.Exceptions.OperationCanceledException))
					return Result.Succeeded;

				return Result.Failed;
			}
		}
	}

	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
	class getLicenseCodeCmd : NoLicCommand {
		protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements) {
			try {
				LicenseManager lm = LicenseManagerRvt2pdf.createFor3dPdfExport2017();
				// Fetches the lock code that the message box then shows to the user.
				string info = lm.getLockCode();

				System.Windows.Forms.MessageBox.Show(info, "BrareRio: License Code",
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				return Result.Succeeded;
			} catch(Exception ex) {
				Debug.rvt_assert(false, ex.Message);
				if(ex.GetType() == typeof(Autodesk.Revit.Exceptions.OperationCanceledException))
					return Result.Succeeded;

				return Result.Failed;
			}
		}
	}

	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
	class showLicenseInfoCmd : NoLicCommand {
		protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements) {
			try {
				LicenseManager lm = LicenseManagerRvt2pdf.createFor3dPdfExport2017();
				string licenseInfo = lm.getCurrentLicenseInfo();

				TaskDialog td = new TaskDialog("BrareRio: Current License information") {
					MainIcon = TaskDialogIcon.TaskDialogIconInformation,
					TitleAutoPrefix = false,
					AllowCancellation = true,
					MainInstruction = message,
					MainContent = licenseInfo,
					ExpandedContent = string.Format("UserID:{0}", revit.Application.Application.LoginUserId),
					CommonButtons = TaskDialogCommonButtons.Ok,
				};
				var res = td.Show();
				return Result.Succeeded;
			} catch(Exception ex) {
				Debug.rvt_assert(false, ex.Message);
				if(ex.GetType() == typeof(Autodesk.Revit.Exceptions.OperationCanceledException))
					return Result.Succeeded;

				return Result.Failed;
			}
		}
	}
}
