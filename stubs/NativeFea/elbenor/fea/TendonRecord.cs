// Stand-in for the native CDB tendon geometry record: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>A tendon's geometry at (FeaKeys.Tendon, id); its definition points are at (FeaKeys.TendonPoints, id).</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct TendonRecord
    {
        public int id;
        public int prestressing_system_id;
        public int reference_axis_id;
        public int type;
        public fixed char name[64];

        public string Name
        {
            get { fixed (char* t = name) return new string(t); }
            set { fixed (char* t = name) RecordText.Put(t, 64, value); }
        }
    }
}
