// Stand-in for the native CDB required-reinforcement record read by elbenor::fea: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>
    /// Required reinforcement [cm2 or cm2/m] of an element at one position; all rows of a design
    /// case are stored one after another at (FeaKeys.Reinforcement, design case). kind: 1 beam,
    /// 2 column, 3 design element, 4 area. The meaning of as0..as5 depends on the kind.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct ReinforcementRecord
    {
        public int kind;
        public int id;
        public int node_id;
        public double xi;
        public double x, y, z;
        public double as0, as1, as2, as3, as4, as5;
        public double influence;
        public fixed char guid[48];

        public string Guid
        {
            get { fixed (char* t = guid) return new string(t); }
            set { fixed (char* t = guid) RecordText.Put(t, 48, value); }
        }
    }
}
