/*
 * Encodes a load component as combinable flags, with one axis bit, a force or moment bit and a
 * frame bit, and names each combination as a member.
 */
using System;

namespace BrareRio.Analysis
{
    [Flags]
    internal enum LoadType
    {
        Undefined = 0,
        Global = 0x100,
        Local = 0x200,
        /// <summary>
        /// 0x500 is 0x400 plus 0x100, so it also sets the Global bit, and a Global flag test
        /// matches projected members too.
        /// </summary>
        Projected = 0x500,

        Force = 0x10,
        Moment = 0x20,

        X = 1,
        Y = 2,
        Z = 4,

        /// <summary>
        /// Example: PX is 0x10 | 0x200 | 1, which gives 0x211.
        /// </summary>
        PX = Force | Local | X,
        PY = Force | Local | Y,
        PZ = Force | Local | Z,

        MX = Moment | Local | X,
        MY = Moment | Local | Y,
        MZ = Moment | Local | Z,

        PXX = Force | Global | X,
        PYY = Force | Global | Y,
        PZZ = Force | Global | Z,

        MXX = Moment | Global | X,
        MYY = Moment | Global | Y,
        MZZ = Moment | Global | Z,

        PXP = Force | Projected | X,
        PYP = Force | Projected | Y,
        PZP = Force | Projected | Z,

        MXP = Moment | Projected | X,
        MYP = Moment | Projected | Y,
        MZP = Moment | Projected | Z,
    }
}
