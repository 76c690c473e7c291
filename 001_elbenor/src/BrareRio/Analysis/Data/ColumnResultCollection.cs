/*
 * A plain list of the column results that GetColumnResults returns.
 */
using System.Collections.Generic;

namespace BrareRio.Analysis.Data
{
    public class ColumnResultCollection : List<ColumnResults>
    {
    }
}
