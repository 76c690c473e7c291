/*
 * A list holding point, line and area support forces alike.
 */
using System.Collections.Generic;

namespace BrareRio.Analysis.Data
{
    public class SupportForceCollection : List<SupportForce>
    {
    }
}
