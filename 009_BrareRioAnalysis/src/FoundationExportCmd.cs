/*
 * Writes the elements of the active Revit document, as exportables, into a "_foot.dat" text file
 * beside the main system path, then passes that file to SystemGenerateWorker.StartWPS. The command
 * checks for an active view and a valid path, clears failure messages, initializes the export
 * database, collects elements, builds exportables and maps their materials. It then writes a fixed
 * header, each exportable's own output and a closing "END". Failures are cleared at the start and
 * treated at the end, so the reported failures belong to this run only.
 */
using System.IO;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Internal interface for fundation design
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    class FoundationExportCmd : AnalysisCommand
    {
        public FoundationExportCmd()
            : base()
        {
        }

        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            // only when a view is active
            View view = cmdData.Application.ActiveUIDocument.ActiveGraphicalView;
            // Without an active graphical view the command fails before any file is touched.
            if (view == null)
                return Result.Failed;

            // check path-name
            /*
             * specify the names of the dat file and the output file
             */
            string filenameAdt = BrareRio.Application.Instance.MainSystemPathName(RevitDocument);
            if (CheckAndNotify.IsInvalidPathName(filenameAdt))
                return Result.Failed;
            // Example: for a main path "C:\Work\Proj.ext", filepath is "C:\Work" and filename is
            // "Proj", so the output file becomes "C:\Work\Proj_foot.dat".
            string filepath = Path.GetDirectoryName(filenameAdt);
            string filename = Path.GetFileNameWithoutExtension(filenameAdt);

            Revit.Supplements.FailureHandler.ClearMessages();

            // create export-initializer
            ExportInitializer initializer = new ExportInitializer(RevitDocument);
            // If InitDatabase fails, a warning is shown and no file is written.
            if (initializer == null || !initializer.InitDatabase())
            {
                MessageBox.warning(
                    LocalResources.Instance.GetString("FEAX_ALERT_SYSTEM_NOT_PROPERLY_EXPORTED"));
                return Result.Failed;
            }

            // collect revit-elements
            MainSystemElementCollector collector = new MainSystemElementCollector(this.RevitDocument, true, false);
            ICollection<ElementIdentifier> elems = collector.collectElements();

            // create exportables from revit-elements
            FoundationExportablesFactory factory = new FoundationExportablesFactory(RevitDocument);
            ICollection<IExportable> exportables = factory.createExportables(elems);
            // With no exportables, nothing is written or started, yet the command still reports
            // success.
            if (exportables.Count == 0)
                return Result.Succeeded;

            // map materials workpart
            using (TransactionGroup tg = new TransactionGroup(RevitDocument))
            {
                // The material mappings run inside a committed transaction group, so any document
                // changes they make are kept before the file is written.
                tg.Start("Material mapping");
                bool success = initializer.InitMaterialMappings(exportables);
                tg.Commit();
            }

            string filenameDat = Path.Combine(filepath, filename + "_foot.dat");

            // write export file (DAT)
            using (DatFile file = new DatFile(filenameDat))
            {
                // first write all materials to database
                BrareRio.Analysis.Export.ExportManager.InitializeConverterFromSdb(RevitDocument);

                // the output file
                StreamWriter writer = file.Writer;
                System.Globalization.NumberFormatInfo numForm = file.NumberFormat;

                writer.WriteLine(AnalysisAndDesignVersionAgent.Instance.BrandMark);
                writer.WriteLine();
                writer.WriteLine("#DEFINE PROJECT = \"{0}\"", filename);
                writer.WriteLine();
                writer.WriteLine("PROG FOOTING");
                writer.WriteLine("HEAD");
                writer.WriteLine("PAGE UNII 0");
                writer.WriteLine("CTRL IMPO YES");
                writer.WriteLine();

                // print exportables
                foreach (IExportable exportable in exportables)
                {
                    // Each exportable appends its own lines and uses the file's number format for
                    // numeric values.
                    exportable.print(writer, numForm);
                }

                // close file
                writer.WriteLine("END");
            }

            // This runs after the using block has disposed the DatFile, so the file is complete
            // when it is handed on.
            bool ok = SystemGenerateWorker.StartWPS(RevitDocument, filenameDat);

            // Failures are treated whether or not StartWPS succeeded.
            Revit.Supplements.FailureHandler.TreatFailures(RevitUIDocument);

            if (!ok)
                return Result.Failed;
            return Result.Succeeded;
        }
    }
}
