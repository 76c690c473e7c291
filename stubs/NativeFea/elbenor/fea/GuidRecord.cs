// Stand-in for a native CDB record holding one element Guid: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct GuidRecord
    {
        public fixed char guid[48];

        public string Guid
        {
            get { fixed (char* t = guid) return new string(t); }
            set { fixed (char* t = guid) RecordText.Put(t, 48, value); }
        }
    }
}
