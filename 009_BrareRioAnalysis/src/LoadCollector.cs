/*
 * Gathers the point, line and area loads of a document for export. It runs
 * MainSystemElementCollector with grid forcing off, then loads each collected identifier as a
 * LoadBase. When partial export is set, it keeps only loads that LoadsVisibilityChecker reports as
 * visible in the active view.
 */
namespace BrareRio.Analysis
{
	using Autodesk.Revit.DB.Structure;
	using Autodesk.Revit.UI;
	using BrareRio.DBUtils;
	using System;
	using System.Collections.Generic;
	using Autodesk.Revit;
	using Autodesk.Revit.DB;

	internal class LoadCollector : IElementCollector
	{
		/// <summary>
		/// The documents.
		/// </summary>
		private Document m_doc;

		/// <summary>
		/// Export only elements in current view.
		/// </summary>
		private bool m_partialExport;

		public LoadCollector(Document doc, bool partialExport = false)
		{
			if (doc == null)
			{
				throw new ArgumentNullException();
			}

			m_doc = doc;
			m_partialExport = partialExport;
		}

		/// <summary>
		/// Collects the elements.
		/// Also collects analytical elements
		/// </summary>
		/// <returns></returns>
		public ICollection<ElementIdentifier> collectElements()
		{
			// The third argument turns grid forcing off, so no grids are added just to complete
			// the load set.
			var helper = new MainSystemElementCollector(m_doc, m_partialExport, false);

			var allLoads = helper.collectElements();

			LoadsVisibilityChecker checker = new LoadsVisibilityChecker(m_doc, m_doc.ActiveView);

			// A hash set, so an identifier collected twice is returned once.
			HashSet<ElementIdentifier> loads = new HashSet<ElementIdentifier>();

			foreach (var item in allLoads)
			{
				var load = m_doc.getElement<LoadBase>(item);

				if (load != null)
				{
					// Without partial export every load passes; with it, the active-view
					// visibility check decides.
					if ((m_partialExport && checker.IsVisible(load))
						|| ( ! m_partialExport))
					{

						// An exact type match, not "is": any other LoadBase type, including
						// subclasses of these three, is dropped.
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
			}

			return loads;
		}
	}
}
