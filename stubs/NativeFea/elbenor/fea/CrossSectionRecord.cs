// Stand-in for the native CDB cross section record read by elbenor::fea: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>
    /// A cross section's values at (FeaKeys.CrossSection, id): materials, section values [m, m2,
    /// m4], material values E, G [MPa] and gam [kN/m3], and the extent in y and z [m]. kind and
    /// dim0..dim4 keep the shape it was made from (CrossSectionWriter.Polygon, Rectangle, Circle
    /// and the writer's own finer kinds); its outline is at (FeaKeys.CrossSectionLoops, id).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct CrossSectionRecord
    {
        public int id;
        public int id_material;
        public int id_reinforcement_material;
        public int id_shear_reinforcement_material;
        public double A, Ay, Az, It, Iy, Iz, Iyz, ys, zs, ysc, zsc, E, G, gam;
        public double ymin, ymax, zmin, zmax;
        public int kind;
        public double dim0, dim1, dim2, dim3, dim4;
        public fixed char designation[64];

        public string Designation
        {
            get { fixed (char* t = designation) return new string(t); }
            set { fixed (char* t = designation) RecordText.Put(t, 64, value); }
        }

        /// <summary>The program that defined the section (CrossSectionWriter's OriginatingSystem), empty when unknown.</summary>
        public fixed char system[16];

        public string OriginatingSystem
        {
            get { fixed (char* t = system) return new string(t); }
            set { fixed (char* t = system) RecordText.Put(t, 16, value); }
        }
    }
}
