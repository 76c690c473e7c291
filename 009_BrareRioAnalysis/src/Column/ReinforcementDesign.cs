// The reinforcement settings of a column design: written from its callers (ColumnDesignItem,
// ColumnDesignCmd), which only create, store and copy it; the first commit lacks it.
using System;

namespace BrareRio.Analysis.Column
{
    [Serializable]
    public class ReinforcementDesign
    {
        public ReinforcementDesign DeepCopy()
        {
            return (ReinforcementDesign)MemberwiseClone();
        }
    }
}
