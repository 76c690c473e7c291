/*
 * Compares failure items by code and by element ids, matched on IntegerValue in any order.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;

namespace BrareRio.Revit.Supplements
{
    public class FailureItemEqualityComparer : IEqualityComparer<FailureItem>
    {
        public bool Equals(FailureItem a, FailureItem b)
        {
            // Covers the same instance and two nulls.
            if (a == b) { return true; }

            if (a is null || b is null) return false;

            if (a.FailureCode != b.FailureCode) return false;

            // The equal-count check plus the per-id lookup below stand in for comparing the lists
            // as sets.
            if (a.ElementIds.Count != b.ElementIds.Count) return false;
            foreach (ElementId aId in a.ElementIds)
            {
                if (!b.ElementIds.Exists(bId => bId.IntegerValue == aId.IntegerValue))
                {
                    return false;
                }
            }
            return true;
        }

        public int GetHashCode(FailureItem obj)
        {
            if (obj is null) return 0;

            int count = obj.ElementIds == null ? 0 : obj.ElementIds.Count;
            // Uses only the code and the id count, so items that Equals matches always get the
            // same hash.
            return (obj.FailureCode.GetHashCode() * 397) ^ count;
        }
    }
}
