// Stand-in for the native elbenor::fea::PrestressingSystemDataReader: not the maker's code, written from the callers; reads the prestressing systems of a CDB.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct PrestressingSystemDataReader
    {
        public int cdb_index;

        public static unsafe PrestressingSystemDataReader* Create(PrestressingSystemDataReader* p, int cdb_index)
        {
            p->cdb_index = cdb_index;
            return p;
        }

        public static unsafe void Release(PrestressingSystemDataReader* p)
        {
            p->cdb_index = 0;
        }

        public static unsafe PrestressingSystemRecord[] ReadAll(PrestressingSystemDataReader* p)
        {
            return ReadAll(p->cdb_index);
        }

        public static PrestressingSystemRecord[] ReadAll(int cdb_index)
        {
            var list = new System.Collections.Generic.List<PrestressingSystemRecord>();
            foreach (int kwl in CdbRecords.Keys(cdb_index, FeaKeys.PrestressingSystem))
                list.AddRange(CdbRecords.ReadRows<PrestressingSystemRecord>(cdb_index, FeaKeys.PrestressingSystem, kwl));
            return list.ToArray();
        }
    }
}
