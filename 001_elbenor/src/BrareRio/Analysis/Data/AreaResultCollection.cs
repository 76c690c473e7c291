/*
 * A plain list of the area results that GetAreaResults returns.
 */
using System.Collections.Generic;

namespace BrareRio.Analysis.Data
{
    public class AreaResultCollection : List<AreaResults>
    {
    }
}
