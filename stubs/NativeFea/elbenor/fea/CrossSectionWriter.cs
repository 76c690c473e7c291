// Stand-in for the native elbenor::fea::CrossSectionWriter: not the maker's code, written from the callers; computes section values and writes cross sections into a CDB.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>
    /// Writes cross sections with their section values: area and moments of inertia from the
    /// boundary loops (holes subtracted), torsion constant and shear areas for rectangles (It = b
    /// h^3 (1/3 - 0.21 h/b (1 - h^4/(12 b^4))), shear areas 5/6 A), circles and rings (exact A and I, It = Ip,
    /// shear area 0.9 A, 0.5 A for a ring) and other polygons (It = A^4 / (4 pi^2 Ip), 5/6 A); the
    /// shear centre is taken at the centroid. E, G and gam come from the section's material.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 128)]
    public struct CrossSectionWriter
    {
        public int cdb_index;

        public static unsafe CrossSectionWriter* Create(CrossSectionWriter* p, int cdb_index)
        {
            p->cdb_index = cdb_index;
            return p;
        }

        public static unsafe void Release(CrossSectionWriter* p)
        {
            p->cdb_index = 0;
        }

        public const int Polygon = 0, Rectangle = 1, Circle = 2;

        /// <summary>
        /// Computes and stores the section. loops: the outer boundary first, then holes, each as
        /// y, z pairs. For a rectangle dims holds width and height, for a circle the outer and inner
        /// diameter. Returns null, or the reason the section could not be made.
        /// </summary>
        public static unsafe string WriteSection(CrossSectionWriter* p, int section_id, string designation, int material, int reinforcement_material,
            int shear_reinforcement_material, int shape, double[] dims, IList<double[]> loops)
        {
            return WriteSection(p, section_id, designation, material, reinforcement_material, shear_reinforcement_material, shape, dims, loops, shape, dims);
        }

        /// <summary>As above; kind and kind_dims are kept with the section so a reader can tell its shape again (at most five values).</summary>
        public static unsafe string WriteSection(CrossSectionWriter* p, int section_id, string designation, int material, int reinforcement_material,
            int shear_reinforcement_material, int shape, double[] dims, IList<double[]> loops, int kind, double[] kind_dims)
        {
            if (loops == null || loops.Count == 0 || loops[0].Length < 6)
                return "Cross section " + section_id + " has no outer boundary.";
            double a = 0, sy = 0, sz = 0, iyy = 0, izz = 0, iyz = 0;
            for (int l = 0; l < loops.Count; l++)
            {
                double la = 0, lsy = 0, lsz = 0, liyy = 0, lizz = 0, liyz = 0;
                double[] c = loops[l];
                int n = c.Length / 2;
                for (int i = 0; i < n; i++)
                {
                    double y0 = c[2 * i], z0 = c[2 * i + 1], y1 = c[2 * ((i + 1) % n)], z1 = c[2 * ((i + 1) % n) + 1];
                    double k = y0 * z1 - y1 * z0;
                    la += k / 2.0;
                    lsy += (z0 + z1) * k / 6.0;
                    lsz += (y0 + y1) * k / 6.0;
                    liyy += (z0 * z0 + z0 * z1 + z1 * z1) * k / 12.0;
                    lizz += (y0 * y0 + y0 * y1 + y1 * y1) * k / 12.0;
                    liyz += (y0 * z1 + 2 * y0 * z0 + 2 * y1 * z1 + y1 * z0) * k / 24.0;
                }
                // Each loop counts positive whatever its direction; holes are taken off.
                double sign = (la < 0 ? -1.0 : 1.0) * (l == 0 ? 1.0 : -1.0);
                a += sign * la; sy += sign * lsy; sz += sign * lsz; iyy += sign * liyy; izz += sign * lizz; iyz += sign * liyz;
            }
            if (a <= 0.0)
                return "Cross section " + section_id + " has no area.";
            var r = new CrossSectionRecord
            {
                id = section_id,
                id_material = material,
                id_reinforcement_material = reinforcement_material,
                id_shear_reinforcement_material = shear_reinforcement_material,
                A = a,
                ys = sz / a,
                zs = sy / a,
                Designation = designation
            };
            r.Iy = iyy - a * r.zs * r.zs;
            r.Iz = izz - a * r.ys * r.ys;
            r.Iyz = iyz - a * r.ys * r.zs;
            r.ysc = r.ys;
            r.zsc = r.zs;
            if (shape == Rectangle)
            {
                double b = Math.Max(dims[0], dims[1]), h = Math.Min(dims[0], dims[1]);
                r.It = b * h * h * h * (1.0 / 3.0 - 0.21 * h / b * (1.0 - Math.Pow(h, 4) / (12.0 * Math.Pow(b, 4))));
                r.Ay = r.Az = a * 5.0 / 6.0;
            }
            else if (shape == Circle)
            {
                // The loops only approximate the circle: its values are taken exactly.
                r.A = a = Math.PI * (dims[0] * dims[0] - dims[1] * dims[1]) / 4.0;
                r.Iy = r.Iz = Math.PI * (Math.Pow(dims[0], 4) - Math.Pow(dims[1], 4)) / 64.0;
                r.Iyz = 0.0;
                r.It = Math.PI * (Math.Pow(dims[0], 4) - Math.Pow(dims[1], 4)) / 32.0;
                r.Ay = r.Az = a * (dims[1] > 0.0 ? 0.5 : 0.9);
            }
            else
            {
                r.It = a * a * a * a / (4.0 * Math.PI * Math.PI * (r.Iy + r.Iz));
                r.Ay = r.Az = a * 5.0 / 6.0;
            }
            var ys = Enumerable.Range(0, loops[0].Length / 2).Select(i => loops[0][2 * i]).ToList();
            var zs = Enumerable.Range(0, loops[0].Length / 2).Select(i => loops[0][2 * i + 1]).ToList();
            r.ymin = ys.Min(); r.ymax = ys.Max(); r.zmin = zs.Min(); r.zmax = zs.Max();
            MaterialRecord[] m = CdbRecords.ReadRows<MaterialRecord>(p->cdb_index, FeaKeys.Material, material);
            if (m.Length > 0)
            {
                r.E = m[0].E;
                r.G = m[0].G;
                r.gam = m[0].gam;
            }
            r.kind = kind;
            double[] kd = kind_dims ?? new double[0];
            r.dim0 = kd.Length > 0 ? kd[0] : 0.0; r.dim1 = kd.Length > 1 ? kd[1] : 0.0; r.dim2 = kd.Length > 2 ? kd[2] : 0.0;
            r.dim3 = kd.Length > 3 ? kd[3] : 0.0; r.dim4 = kd.Length > 4 ? kd[4] : 0.0;
            CdbRecords.WriteRows(p->cdb_index, FeaKeys.CrossSection, section_id, new[] { r });
            var outline = new List<CrossSectionLoopPointRecord>();
            for (int l = 0; l < loops.Count; l++)
                for (int i = 0; i + 1 < loops[l].Length; i += 2)
                    outline.Add(new CrossSectionLoopPointRecord { loop = l, hole = l == 0 ? 0 : 1, y = loops[l][i], z = loops[l][i + 1] });
            CdbRecords.WriteRows(p->cdb_index, FeaKeys.CrossSectionLoops, section_id, outline.ToArray());
            return null;
        }

        /// <summary>Removes the cross section's records (FeaKeys.CrossSection and CrossSectionLoops, section_id).</summary>
        public static unsafe void DeleteSectionCdb(CrossSectionWriter* p, int section_id)
        {
            CdbRecords.Delete(p->cdb_index, FeaKeys.CrossSection, section_id);
            CdbRecords.Delete(p->cdb_index, FeaKeys.CrossSectionLoops, section_id);
        }
    }
}
