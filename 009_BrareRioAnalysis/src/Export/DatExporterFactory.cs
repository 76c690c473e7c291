/*
 * Maps each kind of exportable to the DAT exporter that writes it, and all of them share one
 * DatStreamWriter. Each new exporter gets the factory's document so it can export children in
 * turn. ExporterFactoryBase.createExporter calls subCreateExporter and then sets the exporter's
 * transform.
 */
using System;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.Analysis.Exportables;
using Arc = BrareRio.Analysis.Exportables.Arc;
using HermiteSpline = BrareRio.Analysis.Exportables.HermiteSpline;
using NurbSpline = BrareRio.Analysis.Exportables.NurbSpline;

namespace BrareRio.Analysis.Export
{
	internal class DatExporterFactory : ExporterFactoryBase
	{
		/* -------- members -------- */
		private readonly DatStreamWriter m_streamWriter;

		/* -------- methods -------- */
		public DatExporterFactory(Document doc, DatStreamWriter writer)
			: base(doc)
		{
			if (writer == null) { throw new ArgumentNullException("DatStreamWriter must not be null."); }

			m_streamWriter = writer;
		}

        /// <summary>
        /// Returns null for an exportable of no listed type; createExporter then returns null too,
        /// and callers treat that as failure.
        /// </summary>
        public override ExporterBase subCreateExporter(IExportable exportable)
        {
            DatExporterBase exporter = null;

            // These checks are independent ifs, not an else-if chain, so if an object matched
            // several of them the last match would be the one kept.
            if (exportable is PointLoad pl)
                exporter = new PointLoadExporter(m_streamWriter, pl);
            if (exportable is LineLoad ll)
                exporter = new LineLoadExporter(m_streamWriter, ll);
            if (exportable is AreaLoad al)
                exporter = new AreaLoadExporter(m_streamWriter, al);
            if (exportable is LoadDistributionArea lda)
                exporter = new LoadDistributionAreaExporter(m_streamWriter, lda);
            if (exportable is SPTConstraint sp)
                exporter = new SPTConstraintExporter(m_streamWriter, sp);
            if (exportable is Straight s)
                exporter = new StraightExporter(m_streamWriter, s);
            if (exportable is Circle c)
                exporter = new CircleExporter(m_streamWriter, c);
            if (exportable is Arc a)
                exporter = new ArcExporter(m_streamWriter, a);
            if (exportable is Polyline p)
                exporter = new PolylineExporter(m_streamWriter, p);
            if (exportable is HermiteSpline hsc)
                exporter = new HermiteSplineExporter(m_streamWriter, hsc);
            if (exportable is NurbSpline nsc)
                exporter = new NurbSplineExporter(m_streamWriter, nsc);
            if (exportable is StructuralAreaBoundary sab)
                exporter = new StructuralAreaBoundaryExporter(m_streamWriter, sab);
            if (exportable is StructuralAreaBoundaryCurve sabc)
                exporter = new StructuralAreaBoundaryCurveExporter(m_streamWriter, sabc);

            // This chain is checked in order and stops at its first match, so the three specific
            // foundation types are tried before StructuralFoundation, which is tested last. Any
            // match here replaces an exporter picked above.
            if (exportable is SleeveFoundation sf)
                exporter = new SleeveFoundationExporter(m_streamWriter, sf);
            else if (exportable is BlockFoundation bf)
                exporter = new BlockFoundationExporter(m_streamWriter, bf);
            else if (exportable is IsolatedFoundation iso)
                exporter = new IsolatedFoundationExporter(m_streamWriter, iso);
            else if (exportable is StructuralFoundation fnd)
                exporter = new GenericFoundationExporter(m_streamWriter, fnd);

            // exportChild needs Document; without it a child export throws ExportableException.
            if (exporter != null) { exporter.Document = Document; }

            return exporter;
        }
	}
}
