// Stand-in for the native CDB tendon definition point record: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>A definition point of a tendon (station s, offsets u/v, slopes dus/dvs, dl/dr, position), stored in order at (FeaKeys.TendonPoints, id).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TendonPointRecord
    {
        public int station_type;
        public double s, u, v, dus, dvs, dl, dr;
        public double x, y, z;
    }
}
