// Stand-in for the Revit API (Autodesk.Revit.DB.BuiltInFailures): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>The ids of the host's own failures the add-ins name.</summary>
    public static class BuiltInFailures
    {
        public static class InaccurateFailures
        {
            public static FailureDefinitionId InaccurateLine { get; } = new FailureDefinitionId(new Guid("6c3f0b2e-4a1d-4e8b-9f27-0d5a8c1e7b34"));
        }
    }
}
