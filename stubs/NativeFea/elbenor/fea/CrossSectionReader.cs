// Stand-in for the native elbenor::fea::CrossSectionReader: not the maker's code, written from the callers; reads the cross sections of a CDB.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct CrossSectionReader
    {
        public int cdb_index;

        public static unsafe CrossSectionReader* Create(CrossSectionReader* p, int cdb_index)
        {
            p->cdb_index = cdb_index;
            return p;
        }

        public static unsafe void Release(CrossSectionReader* p)
        {
            p->cdb_index = 0;
        }

        /// <summary>The cross section stored under id; false when there is none.</summary>
        public static unsafe bool Read(CrossSectionReader* p, int id, out CrossSectionRecord record)
        {
            CrossSectionRecord[] rows = CdbRecords.ReadRows<CrossSectionRecord>(p->cdb_index, FeaKeys.CrossSection, id);
            record = rows.Length > 0 ? rows[0] : default(CrossSectionRecord);
            return rows.Length > 0;
        }

        public static unsafe CrossSectionLoopPointRecord[] ReadOutline(CrossSectionReader* p, int id)
        {
            return CdbRecords.ReadRows<CrossSectionLoopPointRecord>(p->cdb_index, FeaKeys.CrossSectionLoops, id);
        }

        public static unsafe System.Collections.Generic.List<int> GetIds(CrossSectionReader* p)
        {
            return CdbRecords.Keys(p->cdb_index, FeaKeys.CrossSection);
        }
    }
}
