/*
 * Writes a constraint between two points as SPT point records followed by one SPTP line per
 * coupling condition.
 */
using Autodesk.Revit.DB;

namespace BrareRio.Analysis.Export
{
    internal class SPTConstraintExporter : DatExporterBase
    {
        /* ------- members ---------- */
        private readonly SPTConstraint m_constraint;

        /* ------- methods ---------- */
        public SPTConstraintExporter(DatStreamWriter writer, SPTConstraint constraint)
            : base(writer) { m_constraint = constraint; }

        public override bool export()
        {
            if (m_constraint == null) { return false; }

            XYZ start = Transform.OfPoint(m_constraint.StartPoint);
            XYZ end = Transform.OfPoint(m_constraint.EndPoint);
            if (this.ExportToSlabSystem) { start = new XYZ(start.X, start.Y, 0); end = new XYZ(end.X, end.Y, 0); }

            // Constraints of length 0.0001 or less write nothing, yet export still returns true.
            if ((end - start).GetLength() > 0.0001)
            {
                // The start point gets an explicit numbered SPT line only when the number is
                // arbitrary; the end point is always written with NO -.
                if (m_constraint.IsSPTNumberArbitrary)
                {
                    Writer.WriteLine("SPT NO {0} X {1,12} Y {2,12} Z {3,12}",
                        m_constraint.SPTNumber, start.X, start.Y, start.Z);
                }
                Writer.WriteLine("SPT NO - X {0,12} Y {1,12} Z {2,12}",
                    end.X, end.Y, end.Z);

                // Each SPTP line references SPTNumber and GroupNumber; the coordinates above are
                // right-aligned to width 12.
                foreach (string type in m_constraint.CouplingConditions)
                {
                    Writer.WriteLine("SPTP TYPE {0} REF {1} GRP {2}",
                        type, m_constraint.SPTNumber, m_constraint.GroupNumber);
                }
                Writer.WriteLine();
            }

            return true;
        }
    }
}
