// Stand-in for the native CDB load case record read by elbenor::fea: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>
    /// One load case at (FeaKeys.LoadCase, id). A combination lists up to eight load cases with
    /// their factors; its results are the factored sum of theirs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct LoadCaseRecord
    {
        public const int MaxParts = 8;
        public int id;
        public int type;
        public int designTarget;
        public double factorDeadLoad;
        public int partCount;
        public fixed int partIds[MaxParts];
        public fixed double partFactors[MaxParts];
        public fixed char title[64];
        /// <summary>The action (load nature) the load case belongs to, e.g. "G" or "Q".</summary>
        public fixed char action[8];

        public string Title
        {
            get { fixed (char* t = title) return new string(t); }
            set { fixed (char* t = title) RecordText.Put(t, 64, value); }
        }

        public string Action
        {
            get { fixed (char* t = action) return new string(t); }
            set { fixed (char* t = action) RecordText.Put(t, 8, value); }
        }
    }
}
