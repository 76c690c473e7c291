// Stand-in for the native elbenor::fea::CrossSectionWriter: not the maker's code, written from the callers; writes cross sections into a CDB.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [StructLayout(LayoutKind.Sequential, Size = 128)]
    public struct CrossSectionWriter
    {
        public int cdb_index;

        public static unsafe CrossSectionWriter* Create(CrossSectionWriter* p, int cdb_index)
        {
            p->cdb_index = cdb_index;
            return p;
        }

        public static unsafe void Release(CrossSectionWriter* p)
        {
            p->cdb_index = 0;
        }

        /// <summary>Removes the cross section's record (FeaKeys.CrossSection, section_id).</summary>
        public static unsafe void DeleteSectionCdb(CrossSectionWriter* p, int section_id)
        {
            CdbRecords.Delete(p->cdb_index, FeaKeys.CrossSection, section_id);
        }
    }
}
