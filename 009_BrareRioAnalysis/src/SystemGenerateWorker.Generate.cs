using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Export;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Generates the FE system of the main system or of a subsystem: collects the elements of the
    /// 3D view, writes them with their loads into the system's .dat file and starts the solver
    /// (sps.exe) on it.
    /// </summary>
    public static partial class SystemGenerateWorker
    {
        /// <summary>
        /// Generates the main system from the elements of the active view into
        /// MainSystemDirectory\ProjectName.dat and, when IsProcessImmediately is set, calculates it.
        /// </summary>
        public static bool Generate3DFEAModel(Document doc, SystemGenerateData data)
        {
            if (doc == null || data == null)
                return false;

            var initializer = new ExportInitializer(doc);
            if (!initializer.InitDatabase())
                return false;
            if (data.DoInitializationOnly)
                return true;

            ICollection<ElementIdentifier> elements = new MainSystemElementCollector(doc, true, data.ViewData.IsExportGridLines).collectElements();
            ICollection<ElementIdentifier> loads = data.ViewData.TaskApplyLoads
                ? new LoadCollector(doc, true).collectElements()
                : new List<ElementIdentifier>();

            string datFile = Path.Combine(data.MainSystemDirectory, data.ProjectName + ".dat");
            return WriteAndStart(doc, data, initializer, elements, loads, new List<IExportable>(), datFile, data.ProjectName);
        }

        /// <summary>
        /// Generates the model the analytical check reads: the main system under the temporary
        /// name the caller gives in ProjectName.
        /// </summary>
        public static bool GenerateAnalyticalCheckModel(Document doc, SystemGenerateData data)
        {
            return Generate3DFEAModel(doc, data);
        }

        /// <summary>
        /// Runs the solver sps.exe, found in the analysis program folder, on the .dat file and waits
        /// for it. False when the program is missing or ends with an error.
        /// </summary>
        public static bool StartSPSExpress(Document doc, string datFile, string title)
        {
            if (string.IsNullOrEmpty(datFile) || !File.Exists(datFile))
                return false;

            string sps = findSps();
            if (sps == null)
                return false;

            Application.Instance.logMessage(string.Format("{0}: {1} {2}", title, sps, datFile));
            var info = new ProcessStartInfo(sps, spsOptions(datFile, sps))
            {
                WorkingDirectory = Path.GetDirectoryName(datFile),
                UseShellExecute = false
            };
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }

        /// <summary>
        /// Turns the collected elements into exportables, writes the .dat file and, when asked,
        /// starts the solver on it.
        /// </summary>
        internal static bool WriteAndStart(Document doc, SystemGenerateData data, ExportInitializer initializer,
            ICollection<ElementIdentifier> elements, ICollection<ElementIdentifier> loads, List<IExportable> supports,
            string datFile, string title)
        {
            var structural = new StructuralExportablesFactory(doc).createExportables(elements);
            var load_exportables = new LoadExportablesFactory(doc).createExportables(loads);
            if (structural.Count == 0)
            {
                MessageBox.warning("FEAX_STR_ALERT_MAIN_SYSTEM_EXPORT");
                return false;
            }

            using (TransactionGroup tg = new TransactionGroup(doc))
            {
                tg.Start("Material mapping");
                initializer.InitMaterialMappings(structural);
                initializer.InitSectionMappings(structural);
                initializer.InitLoadNatureMapping(load_exportables);
                tg.Commit();
            }

            ExportManager.InitializeConverterFromSdb(doc);
            using (DatFile file = new DatFile(datFile))
            {
                StreamWriter writer = file.Writer;
                System.Globalization.NumberFormatInfo numForm = file.NumberFormat;

                writer.WriteLine(AnalysisAndDesignVersionAgent.Instance.BrandMark);
                writer.WriteLine();
                writer.WriteLine("#DEFINE PROJECT = \"{0}\"", data.ProjectName ?? title);
                writer.WriteLine();

                // the structure: points, lines, areas and supports
                writer.WriteLine("HEAD {0}", title);
                writer.WriteLine("PAGE UNII 0");
                writer.WriteLine("SYST {0}", data.IsSubsystemSyst3D ? "3D" : "2D");
                if (data.ViewData.MeshDetermine == SystemGenerateData.MeshDetermineEnum.MeshDetermineManually)
                {
                    writer.WriteLine("CTRL MESH {0}", data.ViewData.MeshElementType == SystemGenerateData.MeshElementTypeEnum.TriangularElement ? 3 : 1);
                    writer.WriteLine(string.Format(numForm, "CTRL HMIN {0:F3}", Utils.Units.ft2m(data.ViewData.MeshDensity)));
                }
                foreach (IExportable exportable in structural.Concat(supports))
                {
                    exportable.print(writer, numForm);
                }
                writer.WriteLine("END");
                writer.WriteLine();

                // the loads, one load case after the other
                var load_cases = LoadExportablesFactory.GetLoadsSortedByLoadCase(load_exportables);
                if (data.ViewData.TaskApplyLoads && (load_cases.Count > 0 || data.ViewData.IsEnableDeadLoadCase))
                {
                    writer.WriteLine("HEAD Loads");
                    if (data.ViewData.IsEnableDeadLoadCase && !load_cases.ContainsKey(data.ViewData.NumberDeadLoadCase))
                    {
                        writer.WriteLine(string.Format(numForm, "LC {0} DLZ 1.0", data.ViewData.NumberDeadLoadCase));
                    }
                    foreach (var load_case in load_cases)
                    {
                        if (data.ViewData.IsEnableDeadLoadCase && load_case.Key == data.ViewData.NumberDeadLoadCase)
                            writer.WriteLine(string.Format(numForm, "LC {0} DLZ 1.0", load_case.Key));
                        else
                            writer.WriteLine("LC {0}", load_case.Key);
                        foreach (var load in load_case.Value)
                        {
                            load.print(writer, numForm);
                        }
                    }
                    writer.WriteLine("END");
                    writer.WriteLine();
                }

                writer.WriteLine("END");
            }

            if (!data.ViewData.IsProcessImmediately)
                return true;
            bool calculated = StartSPSExpress(doc, datFile, title);

            // The solver's error records in the system database (such as the instabilities the
            // stability check finds) become failure messages of the document.
            string cdbFile = Path.ChangeExtension(datFile, ".cdb");
            if (File.Exists(cdbFile))
            {
                using (var cdb = new BrareRio.DB.FileCdb())
                {
                    if (cdb.open(cdbFile) == BrareRio.DB.CdbError.Okay)
                        AddCdbMessages(doc, BrareRio.DB.CdbHelper.ReadErrorMessages(cdb));
                }
            }
            return calculated;
        }
    }
}
