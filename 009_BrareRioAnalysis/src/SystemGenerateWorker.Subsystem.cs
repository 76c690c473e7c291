/*
 * Writes a subsystem .dat file for the elements a 3D view collects and passes it to WriteAndStart.
 * The export database is initialized first. Then the view's elements, and its loads when
 * requested, are collected. Supports may be added from the building manager. The output path comes
 * from the data or, failing that, from the main system path.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    public static partial class SystemGenerateWorker
    {
        /// <summary>
        /// Generates the subsystem of the 3D view into SubSystemDirectory\SubSystemName.dat, with
        /// supports created where the subsystem rests on the rest of the building.
        /// </summary>
        public static bool GenerateSubsystemModel(Document doc, View3D view, SystemGenerateData data)
        {
            if (doc == null || view == null || data == null)
                return false;

            var initializer = new ExportInitializer(doc);
            if (!initializer.InitDatabase())
                return false;
            // Initialization-only requests stop once the database is ready and report success.
            if (data.DoInitializationOnly)
                return true;

            ICollection<ElementIdentifier> elements = new SubsystemElementCollector(view, data.ViewData.IsExportGridLines).collectElements();
            ICollection<ElementIdentifier> loads = data.ViewData.TaskApplyLoads
                ? new SubsystemLoadCollector(view).collectElements()
                : new List<ElementIdentifier>();

            var supports = new List<IExportable>();
            if (data.ViewData.SubsystemGenerateBoundaryConditions)
            {
                var building_manager = BuildingManager.GetInitializedInstance(doc);
                // Without a building manager, supports stay empty and the subsystem is written
                // without boundary conditions.
                if (building_manager != null)
                    supports.AddRange(new SubsystemSupportExportablesFactory(doc, building_manager).CreateExportables(elements, view));
            }

            string name = string.IsNullOrWhiteSpace(data.SubSystemName) ? view.Name : data.SubSystemName;
            string dir = data.SubSystemDirectory;
            if (string.IsNullOrWhiteSpace(dir))
            {
                string main = Application.Instance.MainSystemPathName(doc);
                // Example: a main path "C:\p\house.dat" gives the folder "C:\p\house_subsystems".
                dir = Path.Combine(Path.GetDirectoryName(main), Path.GetFileNameWithoutExtension(main) + "_subsystems");
            }
            Directory.CreateDirectory(dir);
            string datFile = Path.Combine(dir, name + ".dat");
            // A null analysis name falls back to the subsystem name.
            return WriteAndStart(doc, data, initializer, elements, loads, supports, datFile, data.AnalysisName ?? name);
        }
    }
}
