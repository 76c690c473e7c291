/*
 * Collects the point, line and area loads of a subsystem defined by a view. It seeds the set from
 * the current selection, or from the view's elements when nothing is selected.
 * ElementCollectorHelper then expands the set with physical elements added and grids off. Loads
 * are kept only if LoadsVisibilityChecker finds them visible in the view and their exact type is
 * one of the three. Unlike LoadCollector, the visibility check applies in every case.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
	/// <summary>
	/// Collector for loads in subsystem.
	/// </summary>
	internal class SubsystemLoadCollector : IElementCollector
	{
		/// <summary>
		/// The view.
		/// </summary>
		private View m_view;

		/// <summary>
		/// Initializes a new instance of the <see cref="SubsystemLoadCollector"/> class.
		/// </summary>
		/// <param name="view">The view.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		public SubsystemLoadCollector(View view)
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
			var elements = new ElementSet();
			var uiApp = new UIApplication(m_view.Document.Application);
			// The selection comes from the application's active UI document, while elements are
			// looked up in the view's document.
			var idsSelection = uiApp.ActiveUIDocument.Selection.GetElementIds();

			if (idsSelection.Count > 0)
			{
				// Main system elements
				var eltsSelection = DocumentHelper.getElements(m_view.Document, idsSelection);
				foreach (var el in eltsSelection)
				{
					elements.Insert(el);
				}
			}
			else
			{
				// Fills the set passed by reference with the elements of this view.
				Filtering.getElementsInView(m_view.Document, m_view, ref elements);
			}

			var helper = new ElementCollectorHelper();
			// Physical elements are added automatically, so loads hosted on or linked to the seeds
			// can enter the set.
			helper.AutoAddPhysicalElements = true;
			helper.ForceGrids = false;

			HashSet<ElementIdentifier> allElements = helper.collectElements(m_view.Document, elements);

			LoadsVisibilityChecker checker = new LoadsVisibilityChecker(m_view.Document, m_view);
			HashSet<ElementIdentifier> loads = new HashSet<ElementIdentifier>();

			foreach (var item in allElements)
			{
				var load = DocumentHelper.getElement(m_view.Document, item) as LoadBase;

				// A non-load element, or a load hidden in this view, is skipped.
				if (load != null && checker.IsVisible(load))
				{
					// An exact type match: subclasses and other load kinds are excluded.
					if (load.GetType() == typeof(PointLoad))
					{
						loads.Add(item);
					}
					else if (load.GetType() == typeof(LineLoad))
					{
						loads.Add(item);
					}
					else if (load.GetType() == typeof(AreaLoad))
					{
						loads.Add(item);
					}
				}
			}

			return loads;
		}
	}
}
