// A user-given internal force of a column design: written from its caller (ColumnDesignItem), which
// only stores a list of them; the first commit lacks it.
using System;

namespace BrareRio.Analysis.Column
{
    [Serializable]
    public class InternalForcesUserValue
    {
    }
}
