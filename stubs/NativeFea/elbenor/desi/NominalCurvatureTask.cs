// Stand-in for the native elbenor::desi::NominalCurvatureTask: not the maker's code; the wrapper only releases it.
using System.Runtime.InteropServices;

namespace elbenor.desi
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NominalCurvatureTask
    {
        public int state;

        public static unsafe void Destroy(NominalCurvatureTask* p)
        {
            p->state = 0;
        }
    }
}
