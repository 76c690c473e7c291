// The degree of fixation of a column end in column design: written from its callers (Calculation,
// ColumnDesignItem, ColumnDesignDlgModel); the first commit lacks it.
using System;

namespace BrareRio.Analysis.Column
{
    /// <summary>
    /// How firmly one end of a column is held, per direction: 0 free, 1 fully fixed, values in
    /// between an elastic spring. Stored with the column design item.
    /// </summary>
    [Serializable]
    public class FixationDegree
    {
        public double TranslationY { get; set; }
        public double TranslationZ { get; set; }
        public double RotationY { get; set; }
        public double RotationZ { get; set; }

        public FixationDegree DeepCopy()
        {
            return (FixationDegree)MemberwiseClone();
        }
    }
}
