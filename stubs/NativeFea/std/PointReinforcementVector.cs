// Stand-in for the native std::vector of point reinforcements of a cross section: not the maker's code.
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PointReinforcementVector
    {
        public int count;
    }
}
