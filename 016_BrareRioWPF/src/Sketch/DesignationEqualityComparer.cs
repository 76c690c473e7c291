/*
 * Treats two objects as equal only when both are strings that compare equal under the current
 * culture; a non-string never equals anything and hashes to zero.
 */
using System;
using System.Collections.Generic;

namespace BrareRio.WPF.Sketch
{
    public class DesignationEqualityComparer : IEqualityComparer<object>
    {
        public bool Equals(object a, object b)
        {
            return a is string && b is string && StringComparer.CurrentCulture.Compare(a, b) == 0;
        }

        public int GetHashCode(object obj)
        {
            return (obj as string) != null ? (obj as string).GetHashCode() : 0;
        }
    }
}
