namespace BrareRio.Analysis
{
	using Autodesk.Revit.DB;
	using Autodesk.Revit.UI;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Collects the main-system elements of the whole model or, for a partial export, only those in
	/// the active view, with physical elements added by the helper.
	/// </summary>
	internal class MainSystemElementCollector : IElementCollector
	{
		/// <summary>
		/// The document.
		/// </summary>
		private Document m_doc;

		/// <summary>
		/// Export only elements in current view.
		/// </summary>
		private bool m_partialExport;

		/// <summary>
		/// Consider only selected elements.
		/// </summary>
		private bool m_considerSelected = false;

		/// <summary>
		/// Force grid export.
		/// </summary>
		private bool m_forceGrids = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="MainSystemElementCollector"/> class.
		/// </summary>
		/// <param name="doc">The doc.</param>
		/// <param name="partialExport">if set to <c>true</c> [partial export].</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		public MainSystemElementCollector(Document doc, bool partialExport = false, bool forceGrid = true)
		{
			if (doc == null)
			{
				throw new ArgumentNullException();
			}

			m_doc = doc;
			m_forceGrids = forceGrid;
			m_partialExport = partialExport;
		}

		/// <summary>
		/// Collects the elements.
		/// Also collects analytical elements
		/// </summary>
		/// <returns></returns>
		public ICollection<ElementIdentifier> collectElements()
		{
			var helper = new ElementCollectorHelper();
			helper.AutoAddPhysicalElements = true;
			helper.ForceGrids = m_forceGrids;
			return helper.collectElements(m_doc, getElementOverride());
		}

		/// <summary>
		/// Returns null to mean no restriction; otherwise returns the set of elements the helper
		/// should start from.
		/// </summary>
		private ElementSet getElementOverride()
		{
			var uiApp = new UIApplication(m_doc.Application);
			
			// Export everything
			if ( ! m_partialExport)
			{
				return null;
			}
			
			// Export everything visible in view
			if ( ! m_considerSelected)
			{
				return DBUtils.Filtering.getElementsInActiveView(m_doc);
			}

			// Consider existing selection
			var selected = uiApp.ActiveUIDocument.Selection.GetElementIds();
			// An empty selection falls back to the whole active view, so a partial export never
			// starts from an empty set.
			if (selected.Count == 0)
			{
				return DBUtils.Filtering.getElementsInActiveView(m_doc);
			}

			ElementSet elements = new ElementSet();
			foreach (var id in selected)
			{
				var el = DBUtils.DocumentHelper.getElement(m_doc, id);
				// A selected group counts as its members; the group element itself is not
				// inserted.
				if (el is Group)
				{
					var grp = el as Group;
					
					foreach (var mid in grp.GetMemberIds())
					{
						var mel = DBUtils.DocumentHelper.getElement(m_doc, mid);

						Debug.rvt_assert(mel != null);

						// Missing members are skipped in release builds after the debug assertion.
						if (mel != null)
						{
							elements.Insert(mel);
						}
					}
				}
				else
				{
					elements.Insert(el);
				}
			} 
			return elements;
		}
	}
}
