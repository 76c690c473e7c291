/*
 * Writes a structural area boundary by passing each of its curves, in Curves order, to exportChild
 * with the boundary as parent. A null boundary writes nothing and returns false.
 */
namespace BrareRio.Analysis.Export
{
    class StructuralAreaBoundaryExporter : DatExporterBase
    {
        readonly Exportables.StructuralAreaBoundary m_boundary;

        public StructuralAreaBoundaryExporter(DatStreamWriter writer, Exportables.StructuralAreaBoundary boundary)
            : base(writer)
        {
            m_boundary = boundary;
        }

        public override bool export()
        {
            if (m_boundary == null)
            {
                return false;
            }

            foreach (IExportable curve in m_boundary.Curves)
            {
                exportChild(m_boundary, curve);
            }

            return true;
        }
    }
}
