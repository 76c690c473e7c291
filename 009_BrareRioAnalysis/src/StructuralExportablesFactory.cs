/*
 * Factory for the structural model export. The constructors initialise the tendon duct and result
 * cut line managers with the document and property manager before any ids are filtered. preprocess
 * drops unresolved ids and elements with a disabled analytical model, sorts the rest by kind, and
 * lets the two managers acknowledge the model curves they will export.
 * createExportablesForOneElement then sends each kept element to the export manager for its kind.
 * The number of kept elements is published as RevitElementCount.
 */
using System;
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
    class StructuralExportablesFactory : ExportableFactoryBase
    {
        int _revitElementCount;
        public int RevitElementCount => _revitElementCount;

        StructuralNumberProvider _sIdProvider;


        public StructuralExportablesFactory(Document doc)
            : base(doc)
        {
            _sIdProvider = new StructuralNumberProvider(doc);

            // Preprocessing for tendon ducts
            TendonDuctExportManager.Instance.Init(doc, m_propertyManager);
            // Init on both managers must run before preprocess, which calls Acknowledge on them.
            ResultCutLineExportManager.Instance.Init(doc, m_propertyManager);
        }

		public StructuralExportablesFactory(Document doc, StructuralNumberProvider sIdProvider)
			: base(doc)
		{
            // A null provider is rejected with the same message as in the load factory.
            _sIdProvider = sIdProvider
            ?? throw new ArgumentNullException("sIdProvider", "StructuralNumberProvider may not be null !");

            // Preprocessing for tendon ducts
            TendonDuctExportManager.Instance.Init(doc, m_propertyManager);
            ResultCutLineExportManager.Instance.Init(doc, m_propertyManager);
		}

        /// <summary>
        /// Filters element ids.
        /// </summary>
		protected override IEnumerable<ElementIdentifier> preprocess(IEnumerable<ElementIdentifier> elementIds)
        {
			HashSet<ElementIdentifier> floorIds = new HashSet<ElementIdentifier>();
			HashSet<ElementIdentifier> wallIds = new HashSet<ElementIdentifier>();
			HashSet<ElementIdentifier> beamIds = new HashSet<ElementIdentifier>();
			HashSet<ElementIdentifier> spointIds = new HashSet<ElementIdentifier>();
			HashSet<ElementIdentifier> gridIds = new HashSet<ElementIdentifier>();
			HashSet<ElementIdentifier> boundaryConditionsIds = new HashSet<ElementIdentifier>();
			HashSet<ElementIdentifier> wallFoundationIds = new HashSet<ElementIdentifier>();
			HashSet<ElementIdentifier> analyticalLinkIds = new HashSet<ElementIdentifier>();
            HashSet<ElementIdentifier> cutLineIds = new HashSet<ElementIdentifier>();
            HashSet<ElementIdentifier> tendonDuctsIds = new HashSet<ElementIdentifier>();
            HashSet<ElementIdentifier> referencePointIds = new HashSet<ElementIdentifier>();

			foreach (var id in elementIds)
			{
                Element e = DocumentHelper.getElement(Document, id);
                if (e == null)
                {
                    Debug.rvt_assert(false);
                    continue;
                }
                // Only an explicitly disabled analytical model skips the element; an unreadable
                // parameter leaves it in.
                bool isModelEnabled = true;
                if (Parameters.readParameter(e, BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL, out isModelEnabled)
                    && !isModelEnabled)
                {
                    // ignore analytical model
                    continue;
                }

                // Order matters: footing family instances are caught before the general
                // FamilyInstance branch, and each element lands in at most one set.
                if (e is Floor) floorIds.Add(id);
                else if (e is Wall) wallIds.Add(id);
                else if (e is FamilyInstance asFi
                    && asFi.StructuralType == StructuralType.Footing)        spointIds.Add(id);
                else if (e is FamilyInstance)                                beamIds.Add(id);
                else if (e is Grid)                                          gridIds.Add(id);
                else if (e is BoundaryConditions)                            boundaryConditionsIds.Add(id);
                else if (e is WallFoundation)                                wallFoundationIds.Add(id);
                else if (e is AnalyticalLink)                                analyticalLinkIds.Add(id);
                else if (e is ModelCurve cl && 
                    TendonDuctBusiness.ModelCurveIsTendonDuct(cl))
                {
                    // Tendon ducts are registered with their manager during filtering, before any
                    // exportable is created.
                    TendonDuctExportManager.Instance.Acknowledge(cl);
                    tendonDuctsIds.Add(id);
                }
                else if (e is ModelCurve crvLine
                    && ResultCutLine.ModelCurveIsResultCutLine(crvLine)
                    && ResultCutLineExportManager.Instance.Acknowledge(crvLine))
                {
                    // A result cut line is kept only if Acknowledge returns true; otherwise the
                    // curve falls through to the ReferencePoint check and is dropped.
                    cutLineIds.Add(id);
                }
                else if (e is ReferencePoint)                                referencePointIds.Add(id);
            }
            // The sets are disjoint, since every element goes to at most one of them, so this sum
            // equals the size of the union below.
            _revitElementCount = floorIds.Count + wallIds.Count + beamIds.Count + gridIds.Count
                + boundaryConditionsIds.Count + wallFoundationIds.Count + analyticalLinkIds.Count
                + spointIds.Count
                + cutLineIds.Count + tendonDuctsIds.Count + referencePointIds.Count;

            var allIds = new HashSet<ElementIdentifier>();
            allIds.UnionWith(floorIds);
            allIds.UnionWith(wallIds);
            allIds.UnionWith(boundaryConditionsIds);
            allIds.UnionWith(wallFoundationIds);
			allIds.UnionWith(beamIds);
			allIds.UnionWith(spointIds);
			allIds.UnionWith(gridIds);
			allIds.UnionWith(analyticalLinkIds);
            allIds.UnionWith(referencePointIds);
			allIds.UnionWith(cutLineIds);
			allIds.UnionWith(tendonDuctsIds);

			return allIds;
        }


		protected override ICollection<IExportable> createExportablesForOneElement(ElementIdentifier elementId)
		{
            Element e = DocumentHelper.getElement(Document, elementId);
            if (e == null)
            {
                return null;
            }
            else if (e is Floor asFloor)
            {
                return FloorExportManager.createExportables(asFloor, m_propertyManager, _sIdProvider);
            }
            else if (e is Wall asWall)
            {
                return WallExportManager.createExportables(asWall, m_propertyManager, _sIdProvider);
            }
            else if (e is FamilyInstance asFamily)
            {
                // Covers beams and also the footings that preprocess sorted into spointIds.
                return BeamExportManager.createExportables(asFamily, m_propertyManager, _sIdProvider);
            }
            else if (e is Grid asGrid)
            {
                return GridExportManager.createExportables(asGrid, _sIdProvider);
            }
			else if (e is BoundaryConditions asBC)
			{
                return BoundaryConditionsExportManager.createExportables(asBC, m_propertyManager);
			}
            else if (e is WallFoundation asWF)
            {
                // Wall foundations pass the filter and count toward RevitElementCount, but produce
                // no exportables here.
                return null;
            }
            else if (e is AnalyticalLink asAL)
            {
                List<IExportable> ls = new List<IExportable>();
                // One constraint exportable is built from the analytical link.
                ls.Add(SPTConstraint.createFromAnalyticalLink(asAL, _sIdProvider));
                return ls;
            }
            else if (e is ModelCurve cl)
            {
                // Checked in the same order as in preprocess, so a curve matching both tests is
                // treated as a tendon duct; a curve matching neither falls through to null.
                if(TendonDuctBusiness.ModelCurveIsTendonDuct(cl))
                    return TendonDuctExportManager.Instance.createExportables(cl);
                else if (ResultCutLine.ModelCurveIsResultCutLine(cl))
                    return ResultCutLineExportManager.Instance.createExportables(cl);
            }
            else if (e is ReferencePoint handle)
            {
                return StructuralPointExportManager.createExportables(handle);
            }

            return null;
		}

	}
}
