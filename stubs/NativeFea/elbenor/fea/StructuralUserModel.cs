// Stand-in for the native elbenor::fea::StructuralUserModel: not the maker's code; reads the structural members and design elements stored in a CDB.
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

        public static unsafe elbenor.desi.DesignElement[] GetDesignElements(StructuralUserModel* p)
        {
            var list = new List<elbenor.desi.DesignElement>();
            foreach (int kwl in CdbRecords.Keys(p->cdb_index, FeaKeys.DesignElement))
                list.AddRange(CdbRecords.ReadRows<elbenor.desi.DesignElement>(p->cdb_index, FeaKeys.DesignElement, kwl));
            return list.ToArray();
        }

        public static unsafe DesignSectionRecord[] GetDesignSections(StructuralUserModel* p, int id)
        {
            return CdbRecords.ReadRows<DesignSectionRecord>(p->cdb_index, FeaKeys.DesignSections, id);
        }

        public static unsafe GuidRecord[] GetDesignMembers(StructuralUserModel* p, int id)
        {
            return CdbRecords.ReadRows<GuidRecord>(p->cdb_index, FeaKeys.DesignMembers, id);
        }

        public static unsafe PrestressingSystemRecord[] GetPrestressingSystems(StructuralUserModel* p)
        {
            return PrestressingSystemDataReader.ReadAll(p->cdb_index);
        }

        public static unsafe TendonRecord[] GetTendons(StructuralUserModel* p)
        {
            var list = new List<TendonRecord>();
            foreach (int kwl in CdbRecords.Keys(p->cdb_index, FeaKeys.Tendon))
                list.AddRange(CdbRecords.ReadRows<TendonRecord>(p->cdb_index, FeaKeys.Tendon, kwl));
            return list.ToArray();
        }

        public static unsafe TendonPointRecord[] GetTendonPoints(StructuralUserModel* p, int id)
        {
            return CdbRecords.ReadRows<TendonPointRecord>(p->cdb_index, FeaKeys.TendonPoints, id);
        }

        public static unsafe TendonDataRecord[] GetTendonData(StructuralUserModel* p)
        {
            var list = new List<TendonDataRecord>();
            foreach (int kwl in CdbRecords.Keys(p->cdb_index, FeaKeys.TendonData))
                list.AddRange(CdbRecords.ReadRows<TendonDataRecord>(p->cdb_index, FeaKeys.TendonData, kwl));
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
