/*
 * Exporters for the curve exportables, each writing geometry as DAT lines. SLNB lines describe
 * curves by endpoints, by three points, or by center and normal; SLNP and SLNN lines carry spline
 * control points and knots. Every point goes through the exporter's Transform, and in slab mode
 * point Z values are set to 0. Each export returns false only for a null curve.
 */
using Autodesk.Revit.DB;
using BrareRio.Analysis.Exportables;
using Arc = BrareRio.Analysis.Exportables.Arc;
using HermiteSpline = BrareRio.Analysis.Exportables.HermiteSpline;
using NurbSpline = BrareRio.Analysis.Exportables.NurbSpline;

namespace BrareRio.Analysis.Export
{
    internal class StraightExporter : DatExporterBase
    {
        /* ------- members ---------- */
        private readonly Straight m_straight;

        /* ------- methods ---------- */
        public StraightExporter(DatStreamWriter writer, Straight straight)
        : base(writer) { m_straight = straight; }

        public override bool export()
        {
            if (m_straight == null) { return false; }
            
            XYZ start = Transform.OfPoint(m_straight.StartPoint);
            XYZ end = Transform.OfPoint(m_straight.EndPoint);
            // Flattening happens after the transform, so Z is 0 in the output frame.
            if (this.ExportToSlabSystem) { start = new XYZ(start.X, start.Y, 0); end = new XYZ(end.X, end.Y, 0); }

            Writer.Write("SLNB X1 {0} Y1 {1} Z1 {2} ",
                start.X, start.Y, start.Z);

            Writer.Write("X2 {0} Y2 {1} Z2 {2} ",
                end.X, end.Y, end.Z);

            Writer.WriteLine();

            return true;
        }
    }

    internal class CircleExporter : DatExporterBase
    {
        private readonly Circle m_curve;

        public CircleExporter(DatStreamWriter writer, Circle curve)
            : base(writer) { m_curve = curve; }

        /// <summary>
        /// Writes center, radius and normal on one SLNB line. The radius is written as stored,
        /// without the Transform, and the normal is transformed as a vector but not flattened in
        /// slab mode.
        /// </summary>
        public override bool export()
        {
            if (m_curve == null)
            { return false; }

            XYZ center = Transform.OfPoint(m_curve.Center);
            XYZ normal = Transform.OfVector(m_curve.Normal);

            if (this.ExportToSlabSystem) { center = new XYZ(center.X, center.Y, 0); }

            Writer.Write("SLNB XM {0} YM {1} ZM {2} ",
                         center.X, center.Y, center.Z);
            Writer.Write("R {0} ",
                         m_curve.Radius);
            Writer.Write("NX {0} NY {1} NZ {2} ",
                         normal.X, normal.Y, normal.Z);
            Writer.WriteLine();

            return true;
        }
    }

    internal class ArcExporter : DatExporterBase
    {
        private readonly Arc m_curve;

        public ArcExporter(DatStreamWriter writer, Arc curve)
            : base(writer) { m_curve = curve; }

        /// <summary>
        /// An arc is written by its three points, in the order first, second, third.
        /// </summary>
        public override bool export()
        {
            if (m_curve == null)
            { return false; }

            XYZ p0 = Transform.OfPoint(m_curve.FirstPoint);
            XYZ p1 = Transform.OfPoint(m_curve.SecondPoint);
            XYZ p2 = Transform.OfPoint(m_curve.ThirdPoint);

            if (this.ExportToSlabSystem) { p0 = new XYZ(p0.X, p0.Y, 0); p1 = new XYZ(p1.X, p1.Y, 0); p2 = new XYZ(p2.X, p2.Y, 0); }

            Writer.Write("SLNB X1 {0} Y1 {1} Z1 {2} ",
                         p0.X, p0.Y, p0.Z);
            Writer.Write("X2 {0} Y2 {1} Z2 {2} ",
                         p1.X, p1.Y, p1.Z);
            Writer.Write("X3 {0} Y3 {1} Z3 {2} ",
                         p2.X, p2.Y, p2.Z);
            Writer.WriteLine();

            return true;
        }
    }

    internal class PolylineExporter : DatExporterBase
    {
        private readonly Polyline m_curve;

        public PolylineExporter(DatStreamWriter writer, Polyline curve)
            : base(writer) { m_curve = curve; }

        /// <summary>
        /// Writes one SLNB line per consecutive pair of points, so n points give n − 1 segments;
        /// for example, 4 points write 3 lines. With fewer than two points nothing is written, but
        /// true is still returned.
        /// </summary>
        public override bool export()
        {
            if (m_curve == null)
            { return false; }

            for (int i = 0; i < m_curve.Points.Count - 1; i++)
            {
                XYZ start = Transform.OfPoint(m_curve.Points[i]);
                XYZ end = Transform.OfPoint(m_curve.Points[i + 1]);
                if (this.ExportToSlabSystem) { start = new XYZ(start.X, start.Y, 0); end = new XYZ(end.X, end.Y, 0); }
                Writer.Write("SLNB X1 {0} Y1 {1} Z1 {2} ",
                             start.X, start.Y, start.Z);
                Writer.Write("X2 {0} Y2 {1} Z2 {2} ",
                             end.X, end.Y, end.Z);
                Writer.WriteLine();
            }

            return true;
        }
    }

    internal class HermiteSplineExporter : DatExporterBase
    {
        private readonly HermiteSpline m_curve;

        public HermiteSplineExporter(DatStreamWriter writer, HermiteSpline curve)
            : base(writer) { m_curve = curve; }

        /// <summary>
        /// Writes one SLNP line per control point, adding DX, DY and DZ when that point's tangent
        /// is non-null. Tangents is indexed alongside ControlPoints, so it needs at least as many
        /// entries.
        /// </summary>
        public override bool export()
        {
            if (m_curve == null)
            { return false; }

            for (int i = 0; i < m_curve.ControlPoints.Count; i++)
            {
                XYZ point = Transform.OfPoint(m_curve.ControlPoints[i]);
                if (this.ExportToSlabSystem) { point = new XYZ(point.X, point.Y, 0); }
                Writer.Write("SLNP X {0} Y {1} Z {2} ",
                            point.X, point.Y, point.Z);
                if(m_curve.Tangents[i] != null)
                {
                    XYZ tangent = Transform.OfVector(m_curve.Tangents[i]);
                    // In slab mode the tangent loses its Z component too, like the point.
                    if (this.ExportToSlabSystem) { tangent = new XYZ(tangent.X, tangent.Y, 0); }
                    Writer.Write("DX {0} DY {1} DZ {2}",
                                tangent.X, tangent.Y, tangent.Z);
                }
                Writer.WriteLine();
            }

            return true;
        }
    }

    internal class NurbSplineExporter : DatExporterBase
    {
        private readonly NurbSpline m_curve;

        public NurbSplineExporter(DatStreamWriter writer, NurbSpline curve)
            : base(writer) { m_curve = curve; }

        /// <summary>
        /// Writes a header line and the control-point block. When knots exist, it then writes a
        /// knot block whose first SLNN line also carries the degree, followed by a blank line.
        /// </summary>
        public override bool export()
        {
            if (m_curve == null)
            { return false; }
            
            Writer.WriteLine("$ SPLINE Control Points");
            for (int i = 0; i < m_curve.ControlPoints.Count; i++)
            {
                XYZ point = Transform.OfPoint(m_curve.ControlPoints[i]);
                if (this.ExportToSlabSystem) { point = new XYZ(point.X, point.Y, 0); }
                Writer.Write("SLNP X {0} Y {1} Z {2}", 
                            point.X, point.Y, point.Z);
                // Weights, when present, is indexed by control point, so it needs an entry for
                // each one.
                if (m_curve.Weights != null)
                {
                    Writer.Write(" W {0}", 
                                m_curve.Weights[i]);
                }
                Writer.WriteLine();
            }
            
            if (m_curve.Knots != null)
            {
                bool firstKnot = true;
                // For example, knots 0, 0, 1, 1 with degree 1 write SLNN S 0 DEGR 1, then SLNN S
                // 0, SLNN S 1 and SLNN S 1, with the numbers in the writer's fixed-point form.
                foreach(double knot in m_curve.Knots)
                {
                    if (firstKnot) { Writer.WriteLine("$ SPLINE Knots"); }

                    Writer.Write("SLNN S {0}", 
                                knot);
                    if (firstKnot)
                    {
                        Writer.Write(" DEGR {0}",
                                    m_curve.Degree);
                        firstKnot = false;
                    }
                    Writer.WriteLine();
                }
                // An empty knot list writes neither header nor SLNN lines, only this blank line.
                Writer.WriteLine();
            }
            
            return true;
        }
    }
}
