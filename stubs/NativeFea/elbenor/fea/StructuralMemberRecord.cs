// Stand-in for the native CDB structural member record read by elbenor::fea: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>
    /// One structural member at (FeaKeys.StructuralMember, id). type: 1 point, 2 column, 3 beam,
    /// 4 other line, 5 wall, 6 slab, 7 other area. x/y/z: the point, or the centre of the member.
    /// An area's FE nodes and quads are at (FeaKeys.AreaNodes, id) and (FeaKeys.AreaQuads, id).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct StructuralMemberRecord
    {
        public const int Point = 1, Column = 2, Beam = 3, Line = 4, Wall = 5, Slab = 6, Area = 7;
        public int id;
        public int type;
        public int section_id;
        public int start_node;
        public int end_node;
        public double x, y, z;
        public double thickness, width, height;
        public fixed char guid[48];
        public fixed char title[64];
        /// <summary>A line's length [m]; an area's material and reinforcement material numbers.</summary>
        public double length;
        public int material, reinforcement_material;

        public string Guid
        {
            get { fixed (char* t = guid) return new string(t); }
            set { fixed (char* t = guid) RecordText.Put(t, 48, value); }
        }

        public string Title
        {
            get { fixed (char* t = title) return new string(t); }
            set { fixed (char* t = title) RecordText.Put(t, 64, value); }
        }
    }
}
