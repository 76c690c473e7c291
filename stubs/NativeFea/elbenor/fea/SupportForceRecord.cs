// Stand-in for the native CDB support force record read by elbenor::fea: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>
    /// One support force row; all rows of a load case are stored one after another at
    /// (FeaKeys.SupportForces, load case). kind: 1 point, 2 line, 3 area. evaluation: 1 nodal,
    /// 2 resultant, 4 distributed, 8 averaged.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct SupportForceRecord
    {
        public int kind;
        public int evaluation;
        public double x, y, z;
        public double px, py, pz, mx, my, mz;
        public double xi;
        public fixed char guid[48];
        /// <summary>Number of the structural member the support belongs to.</summary>
        public int structural_id;

        public string Guid
        {
            get { fixed (char* t = guid) return new string(t); }
            set { fixed (char* t = guid) RecordText.Put(t, 48, value); }
        }
    }
}
