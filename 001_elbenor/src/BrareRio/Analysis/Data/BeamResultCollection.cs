/*
 * A plain list of the beam results that GetBeamResults returns.
 */
using System.Collections.Generic;

namespace BrareRio.Analysis.Data
{
    public class BeamResultCollection : List<BeamResults>
    {
    }
}
