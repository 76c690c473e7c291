/*
 * Drives a single export: an injected factory builds an exporter, which then runs between two
 * static events. The static coordinate-system and converter state is shared by all factories. So
 * InitializeConverterFromSdb or InitializeDefaultConverter must run before any ExporterFactoryBase
 * is constructed, and clearConverter resets that state.
 */
using System;

using Autodesk.Revit.DB;

using BrareRio.DB;

namespace BrareRio.Analysis.Export
{
	internal class ExportManager
	{
		/* -------- members -------- */
		private readonly IExporterFactory m_exporterFactory;

		/* -------- static members -------- */
        public static CoordinateSystemType CoordinateSystem { get; private set; }
        public static SystemConverter SystemConverter { get; private set; }

		/* -------- methods -------- */
		public static void InitializeConverterFromSdb(Document doc)
		{
            var commsettings = new FeaxProjectCommonSettings();
            commsettings.ReadFromDocument(doc);
            CoordinateSystem = commsettings.CoordinateSystemType;

            // The converter is taken from the active database only when the check passes and a
            // work database exists. Otherwise SystemConverter keeps whatever value it had, while
            // CoordinateSystem is still updated.
            var cdb = CDBaseIntegration.CheckAndUpdateActiveSdb(doc, false) ? BrarerioDB.Instance(doc)?.Work : null;
            if (cdb != null)
            {
                var system = new BrarerioSystem(cdb);
                SystemConverter = system.CreateSystemConverter(doc, CoordinateSystem) as SystemConverter;
                Debug.rvt_assert(SystemConverter != null);
            }
        }

        public static void InitializeDefaultConverter(Document doc)
        {
            var commsettings = new FeaxProjectCommonSettings();
            commsettings.ReadFromDocument(doc);
            CoordinateSystem = commsettings.CoordinateSystemType;

            var system = new BrarerioSystem();
            SystemConverter = system.CreateSystemConverter(doc, CoordinateSystem) as SystemConverter;
        }

        public static void clearConverter() { SystemConverter = null; }

		public ExportManager(IExporterFactory factory)
		{
			if (factory == null) { throw new ArgumentNullException("Exporter factory must not be null."); }

			m_exporterFactory = factory;
		}

        public delegate void ExportingHandler(ExporterBase exporter, IExportable exportable);
        /// <summary>
        /// These events are static, so subscribers hear about exports from every ExportManager
        /// instance.
        /// </summary>
        public static event ExportingHandler ItemExporting;

        public delegate void ExportHandler(IExportable exportable);
        public static event ExportHandler ItemExported;

        /// <summary>
        /// Returns false without raising either event when no exporter is made. ItemExporting fires
        /// before export, and ItemExported fires only after a successful one.
        /// </summary>
        public bool export(IExportable exportable)
        {
            var exporter = m_exporterFactory.createExporter(exportable);
            if (exporter == null) { return false; }
            if (ItemExporting != null) ItemExporting(exporter, exportable);

            bool success = exporter.export();
            if (success && ItemExported != null) ItemExported(exportable);
            return success;
        }
	}
}
