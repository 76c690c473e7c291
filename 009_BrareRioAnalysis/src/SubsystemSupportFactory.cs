/*
 * Holds a Revit document and a building graph after rejecting null for either; it defines no other
 * members, so instances only carry these two references.
 */
using Autodesk.Revit.DB;
using System;


namespace BrareRio.Analysis
{
    public class SubsystemSupportFactory
    {
        private readonly Document m_revitDocument;
        private readonly BuildingGraph m_buildingGraph;

        public SubsystemSupportFactory
        (
            Document revitDocument,
            BuildingGraph buildingGraph
        )
        {

            if (revitDocument == null || buildingGraph == null)
            {
                throw new System.ArgumentNullException();
            }

            m_revitDocument = revitDocument;
            m_buildingGraph = buildingGraph;
        }
    }





}
