// Stand-in for the native elbenor::desi::AQBInterface: not the maker's code; the wrapper only closes it.
using System.Runtime.InteropServices;

namespace elbenor.desi
{
    [StructLayout(LayoutKind.Sequential)]
    public struct AQBInterface
    {
        public int cdb_index;

        public static unsafe void Destroy(AQBInterface* p)
        {
            p->cdb_index = 0;
        }
    }
}
