// Stand-in for the native elbenor::fea::PrestressingSystemDataReader: not the maker's code, written from the callers; it keeps the database index it reads from.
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
    }
}
