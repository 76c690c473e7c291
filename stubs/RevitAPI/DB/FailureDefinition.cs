// Stand-in for the Revit API (Autodesk.Revit.DB.FailureDefinition): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>Definitions are registered for the session and found again by their id.</summary>
    public class FailureDefinition
    {
        private static readonly Dictionary<FailureDefinitionId, FailureDefinition> s_registry = new Dictionary<FailureDefinitionId, FailureDefinition>();

        private FailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString)
        {
            Id = id;
            Severity = severity;
            MessageString = messageString;
        }

        public FailureDefinitionId Id { get; }

        public FailureSeverity Severity { get; }

        public string MessageString { get; }

        public static FailureDefinition CreateFailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString)
        {
            var definition = new FailureDefinition(id, severity, messageString);
            s_registry[id] = definition;
            return definition;
        }

        internal static FailureDefinition Find(FailureDefinitionId id) => id != null && s_registry.TryGetValue(id, out FailureDefinition definition) ? definition : null;
    }
}
