/*
 * Finds the boundary conditions and analytical elements that connect a subsystem, defined by a
 * view, to the rest of the model. collectElements seeds ElementCollectorHelper, with physical
 * auto-add and grids off, from the current selection. If that yields any connecting element, it
 * returns them. Otherwise it falls back to every non-type element in the view.
 * filterConnectingElements keeps boundary conditions and maps each AnalyticalModel to its
 * analytical element, dropping those already visible in the view or its linked projects.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
	/// <summary>
	/// Collects elements for subsystem export.
	/// </summary>
	internal class SubsystemConnectingElementCollector : IElementCollector
	{
		/// <summary>
		/// The view.
		/// </summary>
		private View m_view;

		/// <summary>
		/// Initializes a new instance of the <see cref="SubsystemConnectingElementCollector"/> class.
		/// </summary>
		/// <param name="view">The view.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		public SubsystemConnectingElementCollector(View view)
		{
			if (view == null)
			{
				throw new System.ArgumentNullException();
			}

			m_view = view;
		}

		/// <summary>
		/// Collects the elements.
		/// </summary>
		/// <returns></returns>
		public ICollection<ElementIdentifier> collectElements()
		{
			var doc = m_view.Document;
			var uiDoc = new UIDocument(doc);

			var helper = new ElementCollectorHelper();
			helper.AutoAddPhysicalElements = false;
			helper.ForceGrids = false;

			HashSet<ElementIdentifier> elements = null;
			var initialElementSet = new ElementSet();

			var selected = uiDoc.Selection.GetElementIds();

			// An empty selection skips straight to the view-wide pass.
			if (selected.Count > 0)
			{
				foreach (var id in selected)
				{
					initialElementSet.Insert(doc.getElement(id));
				}
				elements = helper.collectElements(doc, initialElementSet);

				var res = filterConnectingElements(elements);
				// A selection that yields no connecting element falls through to the view pass
				// rather than returning an empty set.
				if (res.Count > 0)
				{
					return res;
				}
			}

			var viewElements = new FilteredElementCollector(doc, m_view.Id);
			viewElements.WhereElementIsNotElementType();
			foreach (var element in viewElements)
			{
				// initialElementSet is not cleared first, so after a selection with no result the
				// view pass is seeded with the selected elements plus all view elements.
				initialElementSet.Insert(element);
			}
			elements = helper.collectElements(doc, initialElementSet);
			return filterConnectingElements(elements);
		}

		/// <summary>
		/// Filters the connecting elements, so only the analytical model and boundary conditions are returned.
		/// </summary>
		/// <param name="candidateIds"></param>
		/// <returns></returns>
		private ICollection<ElementIdentifier> filterConnectingElements(IEnumerable<ElementIdentifier> candidateIds)
		{
			HashSet<ElementIdentifier> result = new HashSet<ElementIdentifier>();
			var doc = m_view.Document;

			// Check linked project
			var subsystemIds = ElementCollectorHelper.getAllElementsIncludingLinkedProjectsVisibleInView(doc, m_view);

			foreach (var id in candidateIds)
			{
				Element element = DocumentHelper.getElement(doc, id);
				// Boundary conditions are kept unconditionally, with no visibility check.
				if (element is BoundaryConditions)
				{
					result.Add(id);
					continue;
				}

				var analyticalModel = element as Autodesk.Revit.DB.Structure.AnalyticalModel;
				if (analyticalModel != null)
				{
					var analyticalElement = analyticalModel.Document.getElement(analyticalModel.GetElementId());
					if (analyticalElement != null)
					{
						// The identifier pairs the analytical element with the candidate's
						// identifier, and it is this pair that is looked up in the visible set.
						ElementIdentifier idAnalytical = ElementIdentifier.create(analyticalElement, id);
						// Only analytical elements not visible in the view are kept.
						if ( ! subsystemIds.Contains(idAnalytical))
						{
							result.Add(idAnalytical);
						}
					}
				}
			}

			return result;
		}
	}
}
