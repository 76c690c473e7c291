/*
 * Base for exporters that write text records to a shared DatStreamWriter. It also lets one
 * exporter export a nested exportable through a fresh DatExporterFactory, with the parent's
 * transform applied to it only for the duration of that call.
 */
using System;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis.Export
{
	internal abstract class DatExporterBase : ExporterBase
	{
        /* -------- members -------- */
        private readonly DatStreamWriter m_streamWriter;

        public Document Document { get; set; }
        public Boolean ExportToSlabSystem { get; set; }

        /* -------- methods -------- */
        protected DatExporterBase(DatStreamWriter writer)
		{
			if (writer == null) { throw new ArgumentNullException("DatStreamWriter must not be null."); }

			m_streamWriter = writer;
		}

		protected DatStreamWriter Writer { get { return m_streamWriter; } }

		/// <summary>
		/// Exports child in parent's frame. The child's transform becomes parent × child, and the
		/// factory then prefixes its total transform. ExportToSlabSystem is passed on to the child
		/// exporter, and the result is that exporter's return value.
		/// </summary>
		protected bool exportChild(IExportable parent, IExportable child)
		{
			if (parent == null) { throw new ExportableException("Failed to export child. Parent is null."); }
			if (child == null) { throw new ExportableException("Failed to export child. Child is null."); }
            if (Document == null) { throw new ExportableException("Failed to export child. Document not set."); }

			// The copy lets finally restore the child even when export throws, so a reused child
			// is never left composed twice.
			Transform originalTransform = new Transform(child.Transform);
			Transform childTransform = parent.Transform.Multiply(originalTransform);

			child.Transform = childTransform;

			try
			{
				var exporterFactory = new DatExporterFactory(Document, Writer);
				var exporter = exporterFactory.createExporter(child);
				if (exporter == null) { throw new ExportableException("Failed to export child. Couldn't create exportable."); }
                if (exporter is DatExporterBase dat)
                {
                    dat.ExportToSlabSystem = this.ExportToSlabSystem;
                }
				return exporter.export();
			}
			catch (ExportableException) { throw; }
			catch (Exception e)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("Unhandled Exportable Exception.", e);
				throw new ExportableException("Failed to export child. Exception.", e);
			}
			finally
			{
				child.Transform = originalTransform;
			}
		}
	}
}
