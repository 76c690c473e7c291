using System;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Orders cases by number, then by type. At equal numbers Designcase sorts before GZ1.
    /// </summary>
    public class CaseWrapper : IComparable
    {
        public CaseType Type { get; set; }
        public int Value { get; set; }

        public CaseWrapper(CaseType type, int value)
        {
            Type = type;
            Value = value;
        }

        public int CompareTo(object obj)
        {
            // A non-CaseWrapper argument gives null and then a NullReferenceException.
            CaseWrapper cw = obj as CaseWrapper;
            // first criteria: load case
            // second criteria: load case type.
            // the bottleneck is that a designcase could be a GZ2
            if (Value < cw.Value)
            {
                return -1;
            }
            else if (Value == cw.Value)
            {
                if (Type == CaseType.Designcase && cw.Type == CaseType.Loadcase)
                {
                    return -1;
                }
                if (Type == cw.Type)
                {
                    return 0;
                }
                // Other type pairs at an equal number all return 1, so the order isn't symmetric
                // for them.
                return 1;
            }
            return 1;
        }
    }
}
