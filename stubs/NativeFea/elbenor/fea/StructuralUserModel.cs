// Stand-in for the native elbenor::fea::StructuralUserModel: not the maker's code; reads the structural members stored in a CDB.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct StructuralUserModel
    {
        public int cdb_index;

        public static unsafe StructuralUserModel* Create(StructuralUserModel* p, int cdb_index)
        {
            p->cdb_index = cdb_index;
            return p;
        }

        public static unsafe void Destroy(StructuralUserModel* p)
        {
            p->cdb_index = 0;
        }

        public static unsafe StructuralMemberRecord[] GetStructuralMembers(StructuralUserModel* p)
        {
            var list = new List<StructuralMemberRecord>();
            foreach (int kwl in CdbRecords.Keys(p->cdb_index, FeaKeys.StructuralMember))
                list.AddRange(CdbRecords.ReadRows<StructuralMemberRecord>(p->cdb_index, FeaKeys.StructuralMember, kwl));
            return list.ToArray();
        }

        public static unsafe AreaNodeRecord[] GetAreaNodes(StructuralUserModel* p, int id)
        {
            return CdbRecords.ReadRows<AreaNodeRecord>(p->cdb_index, FeaKeys.AreaNodes, id);
        }

        public static unsafe AreaQuadRecord[] GetAreaQuads(StructuralUserModel* p, int id)
        {
            return CdbRecords.ReadRows<AreaQuadRecord>(p->cdb_index, FeaKeys.AreaQuads, id);
        }
    }
}
