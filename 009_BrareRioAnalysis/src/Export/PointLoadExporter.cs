/*
 * Writes a point load as one POIN record per nonzero load component. export walks every
 * combination of coordinate system, force or moment, and axis. Each candidate is filtered by the
 * load's local flag, given a value through the Component helper, and written only if it does not
 * print as zero.
 */
using System;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis.Export
{
    internal class PointLoadExporter : LoadExporterBase
    {
        private readonly PointLoad m_load;

        public PointLoadExporter(DatStreamWriter writer, PointLoad load)
            : base(writer) { m_load = load; }

        /// <summary>
        /// Returns true when at least one component was written, and false for a null load or when
        /// all components round to zero.
        /// </summary>
        public override bool export()
        {
            if (m_load == null) { return false; }

            bool atLeastAComponentExported = false;

            // 2 systems × 2 methods × 3 axes give 12 candidates, and the filter in
            // exportOneComponent keeps the 6 that belong to the load's own system.
            var loadCoordinateSystems = new LoadType[] { LoadType.Global, LoadType.Local };
            var loadDefinitionMethods = new LoadType[] { LoadType.Force, LoadType.Moment };

            foreach (var coordinateSystem in loadCoordinateSystems)
            {
                foreach (var definitionMethod in loadDefinitionMethods)
                {
                    exportOneComponent(coordinateSystem | definitionMethod | LoadType.X, ref atLeastAComponentExported);
                    exportOneComponent(coordinateSystem | definitionMethod | LoadType.Y, ref atLeastAComponentExported);
                    exportOneComponent(coordinateSystem | definitionMethod | LoadType.Z, ref atLeastAComponentExported);
                }
            }

            return atLeastAComponentExported;
        }

        private void exportOneComponent(LoadType type, ref bool atLeastOneComponentExported)
        {
            // Skips global types for a local load and local types for a global load.
            if (m_load.UseLocalCoordinateSystem ? ((type & LoadType.Local) == 0) : ((type & LoadType.Local) == LoadType.Local))
            { return; }

            // Global components of a projected load also carry the Projected flag, which is then
            // written into the TYPE field.
            if (type.HasFlag(LoadType.Global) && m_load.IsProjectedLoad)
            {
                type |= LoadType.Projected;
            }

            var log = new Component(this, type);
            bool success = log.print();
            // Once true, the flag stays true even if later components are skipped.
            if (atLeastOneComponentExported == false)
            {
                atLeastOneComponentExported = success;
            }
        }

        /* -------- typs -------- */
        private struct Component
        {
            private readonly LoadType m_type;
            private PointLoadExporter m_o;

            public Component(PointLoadExporter outer, LoadType type) { m_o = outer; m_type = type; }

            /// <summary>
            /// Writes a blank line, then the record. TYPE and P always appear. REF appears only for
            /// a non-AUTO reference with a positive element number, and TITL only for a nonblank
            /// title. The record ends with the transformed point, whose Z is 0 in slab mode.
            /// </summary>
            public bool print()
            {
                double value = getLoadValue();
                if (m_o.Writer.isZeroString(value))
                { return false; }

                m_o.Writer.WriteLine();

                m_o.Writer.Write(" POIN TYPE {0} P {1} ", m_type, value);

                if (m_o.m_load.Reference.TypeOfElement != LoadReference.ElementType.AUTO && (m_o.m_load.Reference.ReferencedElementNumber > 0))
                {
                    m_o.Writer.Write(
                        "REF {0} NO {1} ",
                        m_o.m_load.Reference.TypeOfElement,
                        m_o.m_load.Reference.ReferencedElementNumber);
                }
                if (String.IsNullOrWhiteSpace(m_o.m_load.Title) == false)
                {
                    m_o.Writer.Write("TITL {0} ", m_o.m_load.Title);
                }

                var point = m_o.Transform.OfPoint(m_o.m_load.LoadPoint.Coordinates);
                double x = point.X;
                double y = point.Y;
                double z = m_o.ExportToSlabSystem ? 0 : point.Z;
                m_o.Writer.Write("X {0} Y {1} Z {2}", x, y, z);

                m_o.Writer.WriteLine();

                return true;
            }

            /// <summary>
            /// Local types rotate the vector by LocalSystem alone, while global types use the
            /// exporter's Transform with its conversion; the axis flag then picks the component.
            /// Non-force types read MomentumVector.
            /// </summary>
            private double getLoadValue()
            {
                if (isForceType(m_type))
                {
                    XYZ vector = ((m_type & LoadType.Local) == LoadType.Local) ?
                        m_o.LocalSystem.OfVector(m_o.m_load.LoadPoint.ForceVector) :
                        m_o.Transform.OfVector(m_o.m_load.LoadPoint.ForceVector);
                    return getLoadComponent(m_type, vector);
                }
                else
                {
                    XYZ vector = ((m_type & LoadType.Local) == LoadType.Local) ?
                        m_o.LocalSystem.OfVector(m_o.m_load.LoadPoint.MomentumVector) :
                        m_o.Transform.OfVector(m_o.m_load.LoadPoint.MomentumVector);
                    return getLoadComponent(m_type, vector);
                }
            }
        }
    }
}
