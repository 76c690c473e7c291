// Stand-in for the native elbenor::fea::MaterialReader: not the maker's code, written from the callers; reads the materials of a CDB.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct MaterialReader
    {
        public int cdb_index;

        public static unsafe MaterialReader* Create(MaterialReader* p, int cdb_index)
        {
            p->cdb_index = cdb_index;
            return p;
        }

        public static unsafe void Release(MaterialReader* p)
        {
            p->cdb_index = 0;
        }

        /// <summary>The material stored under nr; false when there is none.</summary>
        public static unsafe bool Read(MaterialReader* p, int nr, out MaterialRecord record)
        {
            MaterialRecord[] rows = CdbRecords.ReadRows<MaterialRecord>(p->cdb_index, FeaKeys.Material, nr);
            record = rows.Length > 0 ? rows[0] : default(MaterialRecord);
            return rows.Length > 0;
        }

        public static unsafe System.Collections.Generic.List<int> GetNumbers(MaterialReader* p)
        {
            return CdbRecords.Keys(p->cdb_index, FeaKeys.Material);
        }
    }
}
