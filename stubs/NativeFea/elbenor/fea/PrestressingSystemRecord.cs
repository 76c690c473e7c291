// Stand-in for the native CDB prestressing system record: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>
    /// A prestressing system at (FeaKeys.PrestressingSystem, id): its steel material, tendon (area
    /// [mm2], wires, nominal force [kN], unintended angle [rad/m]) and duct values [mm, -, m].
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct PrestressingSystemRecord
    {
        public int id;
        public int material;
        public int wires;
        public double area, nominal_force, unintended_angle;
        public double anchor_slip, distance_to_axis, distance_to_edge, friction_release, friction_stressing;
        public double inner_diameter, min_radius, outer_diameter;
        public fixed char designation[64];

        public string Designation
        {
            get { fixed (char* t = designation) return new string(t); }
            set { fixed (char* t = designation) RecordText.Put(t, 64, value); }
        }
    }
}
