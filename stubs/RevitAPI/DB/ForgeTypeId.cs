// Stand-in for the Revit API (Autodesk.Revit.DB.ForgeTypeId): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A unit, spec or group identifier: a type id string.</summary>
  public class ForgeTypeId : IEquatable<ForgeTypeId>
  {
    public ForgeTypeId() { TypeId = string.Empty; }
    public ForgeTypeId(string typeId) { TypeId = typeId ?? string.Empty; }

    public string TypeId { get; }

    public bool Empty() => string.IsNullOrEmpty(TypeId);
    public bool Equals(ForgeTypeId other) => !ReferenceEquals(other, null) && other.TypeId == TypeId;
    public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
    public override int GetHashCode() => TypeId.GetHashCode();
    public override string ToString() => TypeId;
    public static bool operator ==(ForgeTypeId left, ForgeTypeId right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
    public static bool operator !=(ForgeTypeId left, ForgeTypeId right) => !(left == right);
  }
}
