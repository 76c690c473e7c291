using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.ExtensionMethods
{
    /// <summary>
    /// Elements are equal when they have the same id.
    /// </summary>
    public class ElementEqualityComparer : IEqualityComparer<Element>
    {
        public bool Equals(Element x, Element y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.Id.IntegerValue == y.Id.IntegerValue;
        }

        public int GetHashCode(Element obj)
        {
            return obj == null ? 0 : obj.Id.IntegerValue;
        }
    }
}
