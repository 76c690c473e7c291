// Stand-in for the Revit API (Autodesk.Revit.DB.FailureMessage): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FailureMessage
    {
        private readonly FailureDefinitionId _id;
        private List<ElementId> _failingElements = new List<ElementId>();

        public FailureMessage(FailureDefinitionId id)
        {
            if (FailureDefinition.Find(id) == null)
                throw new ArgumentException("The failure definition is not registered.", nameof(id));
            _id = id;
        }

        public FailureDefinitionId GetFailureDefinitionId() => _id;

        public FailureSeverity GetSeverity() => FailureDefinition.Find(_id).Severity;

        public string GetDescriptionText() => FailureDefinition.Find(_id).MessageString;

        public FailureMessage SetFailingElements(ICollection<ElementId> idsToSet)
        {
            _failingElements = new List<ElementId>(idsToSet);
            return this;
        }

        public ICollection<ElementId> GetFailingElements() => new List<ElementId>(_failingElements);
    }
}
