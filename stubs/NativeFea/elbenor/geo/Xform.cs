// Stand-in for the native elbenor::geo::Xform (a 4x4 transformation): not the maker's code.
using System.Runtime.InteropServices;

namespace elbenor.geo
{
    /// <summary>Row-major 4x4 matrix; the columns 0..2 are the basis vectors, column 3 the origin.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 128)]
    public unsafe struct Xform
    {
        public fixed double m[16];

        public static Xform* Create(Xform* p)
        {
            for (int i = 0; i < 16; i++) p->m[i] = (i % 5 == 0) ? 1.0 : 0.0;
            return p;
        }

        public static void Destroy(Xform* p)
        {
        }

        public static void Set(Xform* p, double[] x, double[] y, double[] z, double[] origin)
        {
            for (int r = 0; r < 3; r++)
            {
                p->m[r * 4 + 0] = x[r];
                p->m[r * 4 + 1] = y[r];
                p->m[r * 4 + 2] = z[r];
                p->m[r * 4 + 3] = origin[r];
            }
            p->m[12] = p->m[13] = p->m[14] = 0.0;
            p->m[15] = 1.0;
        }

        public static void Apply(Xform* p, ref double x, ref double y, ref double z)
        {
            double tx = p->m[0] * x + p->m[1] * y + p->m[2] * z + p->m[3];
            double ty = p->m[4] * x + p->m[5] * y + p->m[6] * z + p->m[7];
            double tz = p->m[8] * x + p->m[9] * y + p->m[10] * z + p->m[11];
            x = tx; y = ty; z = tz;
        }
    }
}
