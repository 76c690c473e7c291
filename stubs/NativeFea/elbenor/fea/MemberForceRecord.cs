// Stand-in for the native CDB member force record read by elbenor::fea: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>
    /// Internal forces of a member at the relative position xi (0..1); all rows of a load case are
    /// stored one after another at (FeaKeys.MemberForces, load case). kind: 1 beam, 2 column,
    /// 3 wall resultant, 4 design element.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct MemberForceRecord
    {
        public int kind;
        public int structural_id;
        public double xi;
        public double x, y, z;
        public double n, vy, vz, mt, my, mz;
        public fixed char guid[48];

        public string Guid
        {
            get { fixed (char* t = guid) return new string(t); }
            set { fixed (char* t = guid) RecordText.Put(t, 48, value); }
        }
    }
}
