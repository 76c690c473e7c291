// Stand-in for the native CDB tendon data record: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>A tendon's stressing data at (FeaKeys.TendonData, id): its geometry and elongations [mm].</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct TendonDataRecord
    {
        public int id;
        public int geometry_id;
        public double elongation_start, elongation_end;
        public fixed char name[64];

        public string Name
        {
            get { fixed (char* t = name) return new string(t); }
            set { fixed (char* t = name) RecordText.Put(t, 64, value); }
        }
    }
}
