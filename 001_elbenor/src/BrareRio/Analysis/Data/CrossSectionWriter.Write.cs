using System;
using System.Collections.Generic;
using System.Linq;
using fea = elbenor.fea;

namespace BrareRio.Analysis.Data
{
    public partial class CrossSectionWriter
    {
        /// <summary>The shape a section is written as, kept with it for the reader.</summary>
        internal const int KindPolygon = 0, KindRectangle = 1, KindCircle = 2, KindBeam = 3, KindColumn = 4, KindTBeam = 5;

        private List<string> _errors = new List<string>();

        /// <summary>The program the sections come from.</summary>
        public string OriginatingSystem { get; set; }

        /// <summary>The reasons the last CreateSectionCdb failed; empty after a success.</summary>
        public List<string> GetErrorMessages()
        {
            return new List<string>(_errors);
        }

        /// <summary>
        /// Writes the section under the given number with its section values: rectangles (and
        /// T-beams) from their dimensions, circles from their diameters, any other section from its
        /// boundary loops. False, with GetErrorMessages telling why, when it has no usable outline.
        /// </summary>
        public unsafe bool CreateSectionCdb(int section_id, CrossSection section)
        {
            _errors.Clear();
            int shape = fea.CrossSectionWriter.Polygon, kind = KindPolygon;
            double[] dims = null, kind_dims = null;
            var loops = new List<double[]>();
            if (section is CrossSectionRectangularTBeam t)
            {
                double w = t.Width, h = t.Height, pw = Math.Max(t.PlateWidth, t.Width), pt = t.PlateThickness;
                double zp = t.UpstandBeam ? -h / 2 + pt : h / 2 - pt;
                kind = KindTBeam;
                kind_dims = new[] { t.Width, t.Height, t.PlateWidth, t.PlateThickness, t.UpstandBeam ? 1.0 : 0.0 };
                loops.Add(t.UpstandBeam
                    ? new[] { -pw / 2, -h / 2, pw / 2, -h / 2, pw / 2, zp, w / 2, zp, w / 2, h / 2, -w / 2, h / 2, -w / 2, zp, -pw / 2, zp }
                    : new[] { -w / 2, -h / 2, w / 2, -h / 2, w / 2, zp, pw / 2, zp, pw / 2, h / 2, -pw / 2, h / 2, -pw / 2, zp, -w / 2, zp });
            }
            else if (section is CrossSectionRectangular r)
            {
                shape = fea.CrossSectionWriter.Rectangle;
                kind = r is CrossSectionRectangularBeam ? KindBeam : r is CrossSectionRectangularColumn ? KindColumn : KindRectangle;
                dims = kind_dims = new[] { r.Width, r.Height };
                loops.Add(new[] { -r.Width / 2, -r.Height / 2, r.Width / 2, -r.Height / 2, r.Width / 2, r.Height / 2, -r.Width / 2, r.Height / 2 });
            }
            else if (section is CrossSectionCircular c)
            {
                shape = fea.CrossSectionWriter.Circle;
                kind = KindCircle;
                dims = kind_dims = new[] { c.OuterDiameter, c.InnerDiameter };
                loops.Add(Circle(c.OuterDiameter));
                if (c.InnerDiameter > 0.0)
                    loops.Add(Circle(c.InnerDiameter));
            }
            else
            {
                var boundaries = section.GetBoundaries() ?? new List<CrossSectionBoundaryLoop>();
                foreach (var loop in boundaries.OrderBy(b => b.Type == CrossSectionBoundaryLoop.LoopType.Hole ? 1 : 0))
                    loops.Add(loop.Points.SelectMany(p => new[] { p.Y, p.Z }).ToArray());
            }
            string error = fea.CrossSectionWriter.WriteSection(_pData, section_id, section.Designation, section.IdMaterial,
                section.IdReinforcementMaterial, section.IdShearReinforcementMaterial, shape, dims, loops, kind, kind_dims);
            if (error != null)
                _errors.Add(error);
            else if (!string.IsNullOrEmpty(OriginatingSystem))
            {
                // the section keeps the program that defined it
                fea.CrossSectionRecord[] rows = fea.CdbRecords.ReadRows<fea.CrossSectionRecord>(_pData->cdb_index, fea.FeaKeys.CrossSection, section_id);
                rows[0].OriginatingSystem = OriginatingSystem;
                fea.CdbRecords.WriteRows(_pData->cdb_index, fea.FeaKeys.CrossSection, section_id, rows);
            }
            return error == null;
        }

        /// <summary>
        /// Recognises a rectangle (its four corners and no other points, parallel to y and z) or a
        /// circle (at least eight points at one distance from their centre, within 1 %) in an
        /// outline. Rolled profiles are not recognised: there are no profile tables, so the
        /// designation is not used.
        /// </summary>
        public CrossSectionProfileIdentificationResult ProfileIdentify(string designation, List<CrossSectionPolygonPoint> outline)
        {
            var result = new CrossSectionProfileIdentificationResult();
            if (outline == null || outline.Count < 3)
                return result;
            double ymin = outline.Min(p => p.Y), ymax = outline.Max(p => p.Y), zmin = outline.Min(p => p.Z), zmax = outline.Max(p => p.Z);
            double dy = ymax - ymin, dz = zmax - zmin, tol = 1.0e-6 * Math.Max(dy, dz);
            result.ExtendY = dy;
            result.ExtendZ = dz;
            result.OffsetY = (ymin + ymax) / 2;
            result.OffsetZ = (zmin + zmax) / 2;
            Func<double, double, bool> corner = (y, z) => outline.Any(p => Math.Abs(p.Y - y) < tol && Math.Abs(p.Z - z) < tol);
            bool onEdges = outline.All(p => (Math.Abs(p.Y - ymin) < tol || Math.Abs(p.Y - ymax) < tol) && (Math.Abs(p.Z - zmin) < tol || Math.Abs(p.Z - zmax) < tol));
            if (onEdges && corner(ymin, zmin) && corner(ymax, zmin) && corner(ymax, zmax) && corner(ymin, zmax))
            {
                result.Identifier = "RECT";
                result.Val1 = dy;
                result.Val2 = dz;
                result.Result = CrossSectionProfileIdentificationResult.ResultType.Correct;
                return result;
            }
            double radius = (dy + dz) / 4;
            if (outline.Count >= 8 && Math.Abs(dy - dz) < 0.01 * dy
                && outline.All(p => Math.Abs(Math.Sqrt(Math.Pow(p.Y - result.OffsetY, 2) + Math.Pow(p.Z - result.OffsetZ, 2)) - radius) < 0.01 * radius))
            {
                result.Identifier = "CIRC";
                result.Val1 = dy;
                result.Result = CrossSectionProfileIdentificationResult.ResultType.Correct;
            }
            return result;
        }

        private static double[] Circle(double diameter)
        {
            const int n = 72;
            return Enumerable.Range(0, n).SelectMany(i => new[] { diameter / 2 * Math.Cos(2 * Math.PI * i / n), diameter / 2 * Math.Sin(2 * Math.PI * i / n) }).ToArray();
        }
    }
}
