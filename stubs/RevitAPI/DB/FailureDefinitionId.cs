// Stand-in for the Revit API (Autodesk.Revit.DB.FailureDefinitionId): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB
{
    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public override bool Equals(object obj) => obj is FailureDefinitionId other && other.Guid == Guid;

        public override int GetHashCode() => Guid.GetHashCode();
    }
}
