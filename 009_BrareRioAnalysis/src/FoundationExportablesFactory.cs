/*
 * Factory for the foundation export. It keeps only point boundary conditions and family instances
 * in the structural foundation category, skips elements whose analytical model parameter reads as
 * disabled, and hands each kept element to FoundationExportManager. preprocess publishes the
 * number of kept elements as RevitElementCount.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;
using DB = Autodesk.Revit.DB;
using BrareRio.Analysis.Properties;
using BrareRio.Analysis.Export;
using BrareRio.Analysis;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    class FoundationExportablesFactory : ExportableFactoryBase
    {
        /// <summary>
        /// Written by preprocess; stays 0 until createExportables has run.
        /// </summary>
        int _revitElementCount;
        public int RevitElementCount => _revitElementCount;


		public FoundationExportablesFactory(Document doc)
			: base(doc)
		{
		}

        /// <summary>
        /// Filters element ids.
        /// </summary>
		protected override IEnumerable<ElementIdentifier> preprocess(IEnumerable<ElementIdentifier> elementIds)
        {
			HashSet<ElementIdentifier> boundaryConditionsIds = new HashSet<ElementIdentifier>();
			HashSet<ElementIdentifier> foundationSlabIds = new HashSet<ElementIdentifier>();


			foreach (var id in elementIds)
			{
                // Ids that no longer resolve to an element are dropped after a debug assertion.
                Element e = DocumentHelper.getElement(Document, id);
                if (e == null)
                {
                    Debug.rvt_assert(false);
                    continue;
                }
                bool isModelEnabled = true;
                // If the parameter cannot be read, the element is kept; only an explicit disabled
                // value skips it.
                if (Parameters.readParameter(e, BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL, out isModelEnabled)
                    && !isModelEnabled)
                {
                    Application.Instance.logMessage("Skipping export of element, because its analytical model is disabled.", e);

                    // ignore analytical model
                    continue;
                }

                // Exact type comparisons, so subclasses of these types are not matched here.
                if (e.GetType() == typeof(BoundaryConditions))
				{
					if ((e as BoundaryConditions).GetBoundaryConditionsType()
					== Autodesk.Revit.DB.Structure.BoundaryConditionsType.Point)
					{
						boundaryConditionsIds.Add(id);
					}
				}
				else if (e.GetType() == typeof(FamilyInstance))
                {
                    if (e.Category != null && e.Category.Id.IntegerValue == (int) BuiltInCategory.OST_StructuralFoundation)
					{
						foundationSlabIds.Add(id);
					}
                }
            }
            // Each element goes to at most one set, so the sets are disjoint and this sum equals
            // the size of the union below.
            _revitElementCount = boundaryConditionsIds.Count + foundationSlabIds.Count;

            var allIds = new HashSet<ElementIdentifier>();
            allIds.UnionWith(boundaryConditionsIds);
			allIds.UnionWith(foundationSlabIds);

			return allIds;
        }


		/// <summary>
		/// Elements of any other type, or ids that no longer resolve, yield null, which
		/// createExportables skips.
		/// </summary>
		protected override ICollection<IExportable> createExportablesForOneElement(ElementIdentifier elementId)
		{
            Element e = DocumentHelper.getElement(Document, elementId);
            if (e == null)
            {
                return null;
            }
			else if (e is BoundaryConditions)
			{
                return FoundationExportManager.createExportables(e as BoundaryConditions);
			}
            else if (e is FamilyInstance)
            {
                return FoundationExportManager.createExportables(e as FamilyInstance, m_propertyManager);
            }

            return null;
		}
	}
}
