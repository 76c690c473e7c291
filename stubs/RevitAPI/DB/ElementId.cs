// Stand-in for the Revit API (Autodesk.Revit.DB.ElementId): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB
{
    [Serializable]
    public class ElementId : IComparable<ElementId>, IEquatable<ElementId>
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; }

        public static ElementId InvalidElementId => new ElementId(-1);

        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => IntegerValue;

        public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);

        public static bool operator ==(ElementId left, ElementId right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ElementId left, ElementId right) => !(left == right);

        public override string ToString() => IntegerValue.ToString();

        /// <summary>
        /// Keeps only the low 32 bits, so Value differs from the argument for ids outside the int
        /// range; Revit's ElementId keeps the full 64-bit value.
        /// </summary>
        public ElementId(long id)
        {
            IntegerValue = (int)id;
        }

        public ElementId(BuiltInCategory category)
        {
            IntegerValue = (int)category;
        }

        public ElementId(BuiltInParameter parameter)
        {
            IntegerValue = (int)parameter;
        }

        public long Value => IntegerValue;

        public int Compare(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);

        public static bool operator <(ElementId left, ElementId right) => left.IntegerValue < right.IntegerValue;

        public static bool operator >(ElementId left, ElementId right) => left.IntegerValue > right.IntegerValue;
    }
}
