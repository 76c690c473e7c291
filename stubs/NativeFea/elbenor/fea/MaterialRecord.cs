// Stand-in for the native CDB material record: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>One material at (FeaKeys.Material, nr); moduli in MPa, unit weight in kN/m3.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct MaterialRecord
    {
        public const int Default = 0, Concrete = 1, Steel = 2, Aluminium = 3, Wood = 4;
        public int nr;
        public int kind;
        public int subtype;
        public double E, G, mue, gam, alfa, fk, ft;
        public fixed char designation[32];

        public string Designation
        {
            get { fixed (char* t = designation) return new string(t); }
            set { fixed (char* t = designation) RecordText.Put(t, 32, value); }
        }
    }
}
