// Stand-in for the native CDB area (shell) force record read by elbenor::fea: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>
    /// Forces per unit length of an area at an FE node, in the local directions x (lx, ly, lz) and
    /// z (zx, zy, zz); all rows of a load case are stored one after another at
    /// (FeaKeys.AreaForces, load case). kind: 1 shell.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct AreaForceRecord
    {
        public int kind;
        public int node_id;
        public double x, y, z;
        public double lx, ly, lz;
        public double zx, zy, zz;
        public double mxx, myy, mxy, nxx, nyy, nxy, vx, vy;
        public fixed char guid[48];

        public string Guid
        {
            get { fixed (char* t = guid) return new string(t); }
            set { fixed (char* t = guid) RecordText.Put(t, 48, value); }
        }
    }
}
