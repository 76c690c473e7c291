using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The subsystems of a document, taken from its 3D views that carry a subsystem name, and how
    /// they rest on each other in the building graph. Written from its callers (CreateTransferLoads,
    /// LoadTransferExportablesFactory).
    /// </summary>
    public class FEASubsystemManager
    {
        private readonly Document m_document;
        private readonly BuildingGraph m_graph;
        private readonly List<FEASubsystem> m_subsystems = new List<FEASubsystem>();

        public FEASubsystemManager(Document doc, BuildingGraph graph)
        {
            m_document = doc ?? throw new ArgumentNullException(nameof(doc));
            m_graph = graph ?? throw new ArgumentNullException(nameof(graph));
        }

        /// <summary>
        /// Replaces the known subsystems by those of the document's 3D views (templates left out)
        /// with a subsystem name: each with the building graph members the view shows (analytical
        /// models stand for their physical elements), split into the members that rest on members
        /// outside the view (supporting elements) and the others.
        /// </summary>
        public void CollectSubsystemsFromViews()
        {
            m_subsystems.Clear();
            foreach (var (name, viewId) in SubsystemIntegration.GetSubsystemViews(m_document).OrderBy(v => v.Item2.IntegerValue))
            {
                var members = new List<ElementId>();
                foreach (Element e in new FilteredElementCollector(m_document, viewId).ToElements())
                {
                    ElementId id = (e as AnalyticalModel)?.GetElementId() ?? e.Id;
                    if (m_graph.FindNode(id) != null && !members.Contains(id))
                        members.Add(id);
                }
                var inside = new HashSet<ElementId>(members);
                var supporting = members.Where(id => m_graph.FindNode(id).Relations.Any(r =>
                    r.Type == BuildingGraph.Relation.TypeEnum.ToSupportingElement && !inside.Contains(r.Target.Member))).ToList();
                m_subsystems.Add(new FEASubsystem(name, viewId, members.Except(supporting), supporting));
            }
        }

        /// <summary>The subsystem of the view, or null when the view is none.</summary>
        public FEASubsystem GetSubsystemOfView(ElementId viewId)
        {
            return m_subsystems.FirstOrDefault(s => s.ViewId == viewId);
        }

        /// <summary>The subsystem of the given name, or null.</summary>
        public FEASubsystem GetSubsystemByName(string name)
        {
            return m_subsystems.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>
        /// The subsystem that rests directly on the given one: the first whose supporting elements
        /// are supported by members of the given subsystem. Null when none does.
        /// </summary>
        public FEASubsystem GetNextUpperSubsystem(FEASubsystem subsystem)
        {
            if (subsystem == null)
                return null;
            var lower = new HashSet<ElementId>(subsystem.Elements.Concat(subsystem.SupportingElements));
            return m_subsystems.FirstOrDefault(upper => upper != subsystem && upper.SupportingElements.Any(id =>
                m_graph.FindNode(id).Relations.Any(r => r.Type == BuildingGraph.Relation.TypeEnum.ToSupportingElement && lower.Contains(r.Target.Member))));
        }
    }
}
