// Stand-in for the native CDB design case record read by elbenor::fea: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>One design case at (FeaKeys.DesignCase, id * 100 + n); several may share one id.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct DesignCaseRecord
    {
        public int id;
        public int type;
        public fixed char title[64];

        public string Title
        {
            get { fixed (char* t = title) return new string(t); }
            set { fixed (char* t = title) RecordText.Put(t, 64, value); }
        }
    }
}
