namespace BrareRio.Analysis
{
	using Autodesk.Revit.DB;
	using Autodesk.Revit.DB.Structure;
	using Autodesk.Revit.UI;
	using BrareRio.DBUtils;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Collects elements for subsystem export.
	/// </summary>
	internal class SubsystemElementCollector : IElementCollector
	{
		/// <summary>
		/// The view.
		/// </summary>
		private View m_view;

		/// <summary>
		/// Consider only selected elements.
		/// </summary>
		private bool m_considerSelected = false;

		/// <summary>
		/// Force grid export.
		/// </summary>
		private bool m_forceGridExport = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="SubsystemElementCollector"/> class.
		/// </summary>
		/// <param name="view">The view.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		public SubsystemElementCollector(View view, bool forceGrid = true)
		{
			if (view == null)
			{
				throw new ArgumentNullException();
			}

			m_view = view;
			m_forceGridExport = forceGrid;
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
			helper.ForceGrids = m_forceGridExport;

			HashSet<ElementIdentifier> elements = null;
			var initialElementSet = new ElementSet();

			// m_considerSelected is always false here, so this branch never runs and the view path
			// below is taken.
			if (m_considerSelected)
			{
				var selected = uiDoc.Selection.GetElementIds();
				if (selected.Count > 0)
				{
					foreach (var id in selected)
					{
						initialElementSet.Insert(doc.getElement(id));
					}
					elements = helper.collectElements(doc, initialElementSet);

					var res = filterSubsystemElements(elements);
					// If the selection yields nothing visible, falls through to the whole view;
					// initialElementSet still holds the selected elements, so they are collected
					// again with the view.
					if (res.Count > 0)
					{
						return res;
					}
				}
			}

			// Only instances are taken; element types are excluded.
			var viewElements = new FilteredElementCollector(doc, m_view.Id);
			viewElements.WhereElementIsNotElementType();
			foreach (var element in viewElements)
			{
				initialElementSet.Insert(element);
			}
			elements = helper.collectElements(doc, initialElementSet);
			return filterSubsystemElements(elements);
		}

		/// <summary>
		/// Filters the subsystem elements.
		/// Only the elements that are visible in the current view
		/// </summary>
		/// <param name="candidateIds">The elements.</param>
		/// <returns></returns>
		private ICollection<ElementIdentifier> filterSubsystemElements(ICollection<ElementIdentifier> candidateIds)
		{
			HashSet<ElementIdentifier> result = new HashSet<ElementIdentifier>();
			var doc = m_view.Document;
			var subsystemIds = ElementCollectorHelper.getAllElementsIncludingLinkedProjectsVisibleInView(doc, m_view);

			LoadsVisibilityChecker loadChecker = new LoadsVisibilityChecker(doc, m_view);

			foreach (var id in candidateIds)
			{
				// Candidates come from the helper, so the id is expected to resolve in this
				// document.
				Element e = DBUtils.DocumentHelper.getElement(doc, id);

				// Links, supports, model lines, grids, reference points, loads and analytical
				// models pass without the view check.
				if (e is AnalyticalLink
					|| e is BoundaryConditions
					|| e is ModelLine
					|| e is Grid
					|| e is ReferencePoint
					|| e is LoadBase
					|| e is AnalyticalModel)
				{
					result.Add(id);
					continue;
				}

				// Any other element is kept only when its analytical model, identified with the
				// element's id, is visible in the view or a linked project shown there.
				var analyticalModel = e.GetAnalyticalModel();
				if (analyticalModel != null)
				{
					ElementIdentifier idAnalytical = ElementIdentifier.create(analyticalModel, id);
					if (subsystemIds.Contains(idAnalytical))
					{
						result.Add(id);
					}
				}
			}

			return result;
		}
	}
}
