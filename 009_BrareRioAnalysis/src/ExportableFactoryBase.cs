/*
 * Defines the exception that export code uses to report a failing element, and the shared base for
 * factories that turn Revit element identifiers into exportables. createExportables first lets a
 * subclass filter the identifiers through preprocess, then calls createExportablesForOneElement
 * for each remaining id. A failure on one element is logged, and also collected in Exceptions if
 * it is an ExportableException, and the loop moves on to the next element. Each non-empty result
 * is stamped with its identifier and with a transform built from the chain of link instances
 * leading to the element.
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

namespace BrareRio.Analysis
{
    public class ExportableException : Exception
    {
        /// <summary>
        /// Key under which a failure code is stored in the exception's Data dictionary.
        /// </summary>
        public static string ErrorKey => "FailureCode";
        public ElementId RevitElementId { get; private set; } = ElementId.InvalidElementId;
        public ExportableBase Exportable { get; private set; }

        public ExportableException(string msg)
            : base(msg)
        {
        }

		public ExportableException(string msg, ElementId id)
            : base(msg)
		{
            // A null id is stored as the invalid id, so RevitElementId is never null.
            RevitElementId = id ?? ElementId.InvalidElementId;
		}

		public ExportableException(string msg, Exception inner)
            : base(msg, inner)
        {
        }

		public ExportableException(string msg, ElementId id, Revit.Supplements.FailureHandler.FailureCode code)
			: base(msg)
		{
			RevitElementId = id ?? ElementId.InvalidElementId;
            Data.Add(ErrorKey, code);
		}

		public ExportableException(ElementId id, Revit.Supplements.FailureHandler.FailureCode code)
			: base(code.ToString())
		{
			RevitElementId = id ?? ElementId.InvalidElementId;
			Data.Add(ErrorKey, code);
		}

	}

	abstract class ExportableFactoryBase : IExportableFactory
    {
        protected PropertyManager m_propertyManager;
        readonly Document m_doc;
        protected Document Document => m_doc;

        /// <summary>
        /// Accumulates across calls to createExportables; this class never clears it.
        /// </summary>
        List<ExportableException> m_exceptions = new List<ExportableException>();
        public ReadOnlyCollection<ExportableException> Exceptions => m_exceptions.AsReadOnly();

        protected ExportableFactoryBase(Document doc)
        {
            if (doc == null)
                throw new ArgumentNullException();

            m_doc = doc;
            m_propertyManager = new PropertyManager(doc);
        }

		public ICollection<IExportable> createExportables(IEnumerable<ElementIdentifier> elementIds)
        {
            if (elementIds == null)
                throw new ArgumentNullException();

            // Subclasses may drop or regroup ids here; the default keeps them all.
            var validIds = preprocess(elementIds);

            List<IExportable> exportables = new List<IExportable>();
			foreach (var id in validIds)
            {
                try
                {
                    var exps = createExportablesForOneElement(id);
                    // Null or empty results are skipped without error, so element kinds a factory
                    // does not handle produce nothing.
                    if (exps != null && exps.Count > 0)
                    {
                        setExportableData(id, exps);
                        exportables.AddRange(exps);
                    }
                }
				catch (Exception ex)
				{
                    // Other exception types are only logged; they do not appear in Exceptions.
                    var expEx = ex as ExportableException;
                    if (expEx != null)
                        m_exceptions.Add(expEx);
                    Debug.rvt_assert(false);
					Application.Instance.logError("Exception during Exportable creation of element:"
                        + id + "\n" + ex);
				}
			}

            return exportables;
        }

		protected virtual IEnumerable<ElementIdentifier> preprocess(IEnumerable<ElementIdentifier> elementIds)
        {
            return elementIds;
        }

        protected abstract ICollection<IExportable> createExportablesForOneElement(ElementIdentifier elementId);


		void setExportableData(ElementIdentifier elementId, IEnumerable<IExportable> exportables)
        {
			Transform trans = Transform.Identity;
            List<RevitLinkInstance> links = DocumentHelper.getElementLinkChain(m_doc, elementId);
            if (links != null)
            {
                // After reversing, each link transform is multiplied on the left. For a chain a,
                // b, c the result is a*b*c, so the first link returned is applied last.
                links.Reverse();
				foreach (var l in links)
				{
					trans = l.GetTotalTransform().Multiply(trans);
				}
			}

            // Common Transformations for the exportable
            trans.Origin = Utils.Units.pt2m(trans.Origin);

            // Setting data to exportables
            foreach (var exp in exportables)
            {
                exp.ElementIdentifier = elementId;
                // An exportable that already has a transform keeps it, mapped afterwards by the
                // link transform; one with a null transform gets the link transform alone.
                exp.Transform = exp.Transform == null ? trans
                    : trans.Multiply(exp.Transform);
            }
		}


	}
}
