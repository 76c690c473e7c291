/*
 * Common factory logic: the converter's total transform is computed once at construction and
 * prefixed to each new exporter's transform.
 */
using System;

using Autodesk.Revit.DB;

using BrareRio.DB;

namespace BrareRio.Analysis.Export
{
	internal abstract class ExporterFactoryBase : IExporterFactory
	{
		/* -------- members -------- */
		private readonly Document m_doc;

		/* -------- methods -------- */
		protected ExporterFactoryBase(Document doc)
		{
			if (doc == null) { throw new ArgumentNullException(); }

			m_doc = doc;
			// Reads the static ExportManager.SystemConverter, so constructing a factory throws
			// ArgumentNullException unless a converter has been initialised.
			m_totalTransform = determineTotalTransform();
		}

		protected Document Document { get { return m_doc; } }

		public ExporterBase createExporter(IExportable exportable)
		{
			var exporter = subCreateExporter(exportable);
			if (exporter != null)
			{
				// The exportable's own transform is applied first, then TotalTransform.
				exporter.Transform = TotalTransform.Multiply(exportable.Transform);
			}
			return exporter;
		}

		public abstract ExporterBase subCreateExporter(IExportable exportable);


		/* -------- member -------- */
		private readonly Transform m_totalTransform;
		protected Transform TotalTransform { get { return m_totalTransform; } }

		/* -------- methods -------- */
		private Transform determineTotalTransform()
		{
			ISystemConverter converter = ExportManager.SystemConverter;
			if (converter == null) { throw new ArgumentNullException(); }

			// Converting the identity yields the matrix of the coordinate change itself.
			return converter.toCdbMatrix(Transform.Identity);
		}
	}
}
