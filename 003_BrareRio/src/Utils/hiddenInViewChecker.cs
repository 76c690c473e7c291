/*
 * Decides whether a Revit element counts as hidden in a view: null, hidden itself, its category or
 * any parent category invisible, or matching a category-and-filter rule.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;


namespace BrareRio.Utils
{
	public class HiddenInViewChecker
	{


		public bool IsHidden (Element e)
		{
			if (e == null)
				return true;

			bool checkResult = e.IsHidden (_view);
			if (!checkResult)
				for (Category c = e.Category; c != null && !checkResult; c = c.Parent)
					checkResult = !(c.get_Visible (_view));

			if (!checkResult && _criteria != null)
			{
				foreach (var cit in _criteria)
				{
					// A rule with a null filter hides every element of its categories.
					if (cit.Item1.Any (c => c == e.Category.Id))
					{
						if (cit.Item2 != null)
							checkResult = cit.Item2.PassesFilter (e);
						else
							checkResult = true;
					}

					if (checkResult)
						break;
				}
			}

			return checkResult;
		}


		private View _view;
		private List<System.Tuple<List<ElementId>, ElementParameterFilter>> _criteria = null;
	}
}
