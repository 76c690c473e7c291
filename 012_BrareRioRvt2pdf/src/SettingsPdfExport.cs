/*
 * Runs the 3D PDF export settings as a Revit command and also offers a static entry that collects
 * parameter names per category before showing a separate settings window. The command reopens its
 * dialog as long as the result is None. It keeps accepted data in a static field that the next run
 * passes back into the dialog, and writes it to the project dictionary inside a transaction. The
 * static entry saves its data under another key. Revit's cancellation exception is caught in both
 * and turned into a normal result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using BrareRio.Rvt2pdf.Dialog;

namespace BrareRio.Rvt2pdf
{
    /// <summary>
    /// Manual transaction mode: the command opens its own transaction before writing to the
    /// project.
    /// </summary>
    [Transaction( TransactionMode.Manual ), Regeneration( RegenerationOption.Manual )]
    internal class SettingsPdfExport : NoLicCommand
    {
        /// <summary>
        /// Shared by every run of the command in this session; null on the first run, then the last
        /// accepted dialog data.
        /// </summary>
        private static Rvt2pdfSettingsData m_dlgData;

        protected override Result subExecute( ExternalCommandData commandData, ref string message, ElementSet elements )
        {
            try
            {
                UIDocument revitUIDoc = commandData.Application.ActiveUIDocument;
                System.Reflection.Assembly thisAssembly = GetType().Assembly;

                ResourceProvider resProvider = ResourceProvider.create( "BrareRio.Properties.Resource", thisAssembly );

                DialogResult rslt = System.Windows.Forms.DialogResult.None;
                // A None result reopens a new dialog built from the same saved data.
                while ( System.Windows.Forms.DialogResult.None == rslt )
                {
                    using ( var dlg = new SettingsPdfExportDlg( resProvider, revitUIDoc, m_dlgData, null ) )
                    {
                        rslt = dlg.ShowDialog();
                        // Data is taken only on OK, so Cancel leaves the previous settings in
                        // place.
                        if ( System.Windows.Forms.DialogResult.OK == rslt )
                        {
                            dlg.getData();
                            m_dlgData = dlg.m_dlgData;
                        }
                    }
                }

                if ( System.Windows.Forms.DialogResult.OK != rslt )
                {
                    // Cancelling the dialog stores nothing and reports failure.
                    return Result.Failed;
                }

                ProjectDictionaryAccess prjAccess = new ProjectDictionaryAccess( RevitDocument );
                // The key under which the settings live in the project; a different key starts
                // from defaults.
                // Writing to the project dictionary changes the document, so it needs an open
                // transaction.
                using ( var transaction = new Autodesk.Revit.DB.Transaction( RevitDocument ) )
                {
                    transaction.Start( "Storing 3D PDF export settings" );
                    prjAccess.serializeToDictionary<Rvt2pdfSettingsData>( "BrareRio_Rvt2pdf_SettingsData", m_dlgData );
                    transaction.Commit();
                }
            }
            catch ( Autodesk.Revit.Exceptions.OperationCanceledException )
            {
                // Cancellation raised by Revit is reported as success, unlike cancelling the
                // dialog itself.
                return Result.Succeeded;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Keeps elements that have a category and, for each category, records the parameter names
        /// and category name of the first qualifying element. An element qualifies if it is in one
        /// of three listed category ids or has non-empty geometry, and its geometry is null or
        /// element geometry. Later elements of a category already seen add nothing.
        /// </summary>
        private static void extractCategories(
          IList<Element> elements,
          out IDictionary<int, IList<string>> categoryParams,
          out IDictionary<int, string> categoryNames
        )
        {
            categoryParams = new Dictionary<int, IList<string>>();
            categoryNames = new Dictionary<int, string>();
            // Reassigning the parameter only narrows the local copy; the caller's list stays
            // unchanged.
            elements = elements.Where( o => o.Category != null ).ToList();
            if ( !elements.Any() )
                return;
            Options geomOptions = new Options();
            foreach ( Element element in elements )
            {
                GeometryElement geometry = element.get_Geometry( geomOptions );
                if ( element.Category.Id.IntegerValue == -2001327 || element.Category.Id.IntegerValue == -2001336 || element.Category.Id.IntegerValue == -2009000 ||
                     geometry != null && geometry.Any() )
                {
                    // For those three categories geometry may be null, and such elements pass this check.
                    if ( geometry == null || geometry.IsElementGeometry )
                    {
                        int key = element.Category.Id.IntegerValue;
                        if ( !categoryParams.ContainsKey( key ) )
                        {
                            // The names end up in alphabetical order.
                            IList<string> stringList = element.Parameters.Cast<Parameter>().OrderByDescending( o => o.IsShared ).Select( o => o.Definition.Name ).OrderBy( o => o ).ToList();
                            categoryParams.Add( key, stringList );
                            categoryNames.Add( key, element.Category.Name );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns Cancel without showing anything when the element list is null or empty, and OK
        /// only when the window closes with a true result, after its data has been saved.
        /// </summary>
        public static DialogResult showSettingsDialog( UIDocument revitUIDoc, IList<Element> intances )
        {
            try
            {
                System.Reflection.Assembly thisAssembly = typeof( SettingsPdfExport ).Assembly;

                var resProvider = ResourceProvider.create( "BrareRio.Properties.Resource", thisAssembly );

                if ( intances == null || !intances.Any() )
                {
                    return System.Windows.Forms.DialogResult.Cancel;
                }

                IDictionary<int, IList<string>> categoryParams;
                IDictionary<int, string> categoryNames;
                extractCategories( intances, out categoryParams, out categoryNames );
                var data = SettingsData.Initialize( revitUIDoc.Document );
                data.InitializeCategories( categoryParams, categoryNames );

                var dialog = new SettingsWindow( data );
                dialog.ShowDialog();
                // Anything but true, such as closing the window, returns Cancel and saves nothing.
                if ( dialog.DialogResult == true )
                {
                    ProjectDictionaryAccess prjAccess = new ProjectDictionaryAccess( revitUIDoc.Document );
                    // This key differs from the one the command uses, so the two settings objects
                    // are stored separately.
                    prjAccess.serializeToDictionary<SettingsData>( "BrareRio_Pdf_Export_2018", data );
                    return System.Windows.Forms.DialogResult.OK;
                }
            }
            catch ( Autodesk.Revit.Exceptions.OperationCanceledException )
            {
                return System.Windows.Forms.DialogResult.Cancel;
            }

            return System.Windows.Forms.DialogResult.Cancel;
        }
    }
}
