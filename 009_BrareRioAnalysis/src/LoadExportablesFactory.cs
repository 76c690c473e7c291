/*
 * Factory for the load export. Point, line and area loads each become exportables built with one
 * structural number provider. An unhosted area load whose load distribution area parameter is set
 * also yields a LAR exportable numbered with the lowest free number, and its area loads are
 * pointed at that number. If no LAR can be built, the id is recorded in InvalidLarIds.
 * GetLoadsSortedByLoadCase groups load exportables by load case number in ascending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Properties;
using BrareRio.Analysis.Export;
using BrareRio.Analysis;
using System.Collections.ObjectModel;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Revit.Supplements;

namespace BrareRio.Analysis
{
    class LoadExportablesFactory : ExportableFactoryBase
    {
		public IEnumerable<Int32> LarNumbers => m_larNumbers;
        /// <summary>
        /// LAR numbers handed out by this factory instance; they are kept across elements so that
        /// numbers stay unique within one export.
        /// </summary>
        List<Int32> m_larNumbers = new List<Int32>();

        public ReadOnlyCollection<ElementIdentifier> InvalidLarIds => m_invalidLarIds.AsReadOnly();
		List<ElementIdentifier> m_invalidLarIds = new List<ElementIdentifier>();

		StructuralNumberProvider _sIdProvider;


        public LoadExportablesFactory(Document doc)
            : base(doc)
        {
			// A provider created here belongs to this factory alone; the other constructor lets
			// callers pass one in.
			_sIdProvider = new StructuralNumberProvider(doc);
        }

		public LoadExportablesFactory(Document doc, StructuralNumberProvider sIdProvider)
			: base(doc)
		{
			if (sIdProvider == null)
				throw new ArgumentNullException("sIdProvider", "StructuralNumberProvider may not be null !");
			else
				_sIdProvider = sIdProvider;
			
        }

		public static SortedDictionary<Int32, List<ILoadExportable> > GetLoadsSortedByLoadCase(IEnumerable<IExportable> exportables)
		{
            var dict = new SortedDictionary<Int32, List<ILoadExportable> >();
            foreach (var exportable in exportables)
            {
                // Exportables that are not loads are skipped silently.
                if (!(exportable is ILoadExportable asLoad))
                    continue;

                var loadCase = asLoad.LoadCase;
                if (loadCase == null)
                {
                    // A load without a load case is reported to the failure handler with its
                    // element id (null if it has no element) and left out of the result.
                    Revit.Supplements.FailureHandler.AddMessage
                     ((Revit.Supplements.FailureHandler.FailureCode)
                        Revit.Supplements.FailureHandler.FailureCode.LoadApplicationNoLoadCaseGiven,
                        asLoad.Element?.Id);
                    continue;
                }

                // Example: loads with cases 3, 1, 3 give keys 1 and 3, with the two case-3 loads
                // listed in input order.
                if (!dict.ContainsKey(loadCase.Number))
                {
                    dict.Add(loadCase.Number, new List<ILoadExportable>());
                }

                dict[loadCase.Number].Add(asLoad);
            }
            return dict;
        }

		protected override ICollection<IExportable> createExportablesForOneElement(ElementIdentifier elementId)
		{
            Element e = DocumentHelper.getElement(Document, elementId);
            if (e == null)
                return null;

            List<IExportable> ls = new List<IExportable>();
            if (e is Autodesk.Revit.DB.Structure.PointLoad pl)
            {
                ls.Add(Export.PointLoad.create(pl, m_propertyManager, _sIdProvider));
            }
            else if (e is Autodesk.Revit.DB.Structure.LineLoad ll)
            {
                ls.Add(Export.LineLoad.create(ll, _sIdProvider));
            }
            else if (e is Autodesk.Revit.DB.Structure.AreaLoad al)
            {
                var arloads = Export.AreaLoad.create(al, _sIdProvider);
                ls.AddRange(arloads);

				// Only area loads without a host element can get a LAR.
				if (al.HostElement == null)
                {

                    bool asLar = false;
                    // A missing or unreadable parameter counts as false.
                    if (Parameters.readParameter(al, SharedParameter.Parameter.LoadDistributionArea, out asLar)
                    && asLar)
                    {

                        // find available LAR number
                        int larNr = 1;
                        while (m_larNumbers.Contains(larNr)) larNr++;
                        // The loop above picks the lowest positive number not yet used; with 1, 2
                        // and 4 taken it stops at 3. The number stays reserved even if creating
                        // the LAR fails.
                        m_larNumbers.Add(larNr);

                        var larExp = LoadDistributionArea.createFromAreaLoad(al, larNr);
                        if (larExp != null)
                        {
                            ls.Add(larExp);

                            // set area load references to this LAR !
                            foreach (var aload in arloads)
                            {
                                aload.Reference = new LoadReference(
                                    LoadReference.ElementType.LAR, larNr);
                            }
                        }
                        else
                        {
                            // The area loads are still returned, without a LAR reference.
                            m_invalidLarIds.Add(elementId);
                        }
                        
                    }
                }



            }

            // Set identifiers
            ls.ForEach(exp => exp.ElementIdentifier = elementId);
            // Every exportable, including the LAR, gets this element's identifier; an element of
            // an unsupported type returns an empty list.
            return ls;
		}

	}
}
