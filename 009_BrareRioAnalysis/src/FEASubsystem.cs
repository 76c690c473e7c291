using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    /// <summary>
    /// A subsystem of the FE system: a 3D view that carries a subsystem name, with the members of
    /// the building graph it shows. Written from its callers (CreateTransferLoads,
    /// LoadTransferExportablesFactory); FEASubsystemManager makes them.
    /// </summary>
    public class FEASubsystem
    {
        private readonly List<ElementId> m_elements;
        private readonly List<ElementId> m_supportingElements;

        public FEASubsystem(string name, ElementId viewId, IEnumerable<ElementId> elements, IEnumerable<ElementId> supportingElements)
        {
            Name = name;
            ViewId = viewId;
            m_elements = new List<ElementId>(elements);
            m_supportingElements = new List<ElementId>(supportingElements);
        }

        /// <summary>The subsystem name (the name of its files).</summary>
        public string Name { get; }

        /// <summary>The 3D view of the subsystem.</summary>
        public ElementId ViewId { get; }

        /// <summary>The members the subsystem carries, a new list on every call.</summary>
        public List<ElementId> Elements => new List<ElementId>(m_elements);

        /// <summary>
        /// The members of the subsystem that bear it on members outside it (such as the columns
        /// below its slab); a new list on every call.
        /// </summary>
        public List<ElementId> SupportingElements => new List<ElementId>(m_supportingElements);
    }
}
