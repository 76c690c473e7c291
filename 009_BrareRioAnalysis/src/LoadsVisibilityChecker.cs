/*
 * Records which structural load case subcategories are visible in a view, or in its view template
 * when the template controls that category. IsVisible then checks a load's case name against that
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Utils;

namespace BrareRio.Analysis
{
    public class LoadsVisibilityChecker
    {
        private SortedSet<string> _visibleLoadCases;

        public LoadsVisibilityChecker(Document doc, View view)
        {
            this._visibleLoadCases = new SortedSet<string>();
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            // When a view template controls load case visibility, the template is used to check
            // that settings exist. The visibility itself is then read from the template as well.
            View v = ViewHelper.isVisibilityControlledByTemplate(view, BuiltInCategory.OST_LoadCases) ? doc.GetElement(view.ViewTemplateId) as View : view;
            Category systemLoadCases = Category.GetCategory(doc, BuiltInCategory.OST_LoadCases);

            if (systemLoadCases != null && v != null)
            {
                CategoryNameMapIterator cni = systemLoadCases.SubCategories. ForwardIterator();
                while (cni.MoveNext())
                {
                    Category current = cni.Current as Category;
                    if (current != null)
                    {
                        // Only names visible in the chosen view or template are stored. If the
                        // load case category or the template cannot be found, the set stays empty.
                        bool bValue = current.get_Visible(v);

                        if (bValue && !this._visibleLoadCases.Contains(current.Name))
                        {
                            this._visibleLoadCases.Add(current.Name);
                        }
                    }
                }
            }
            else
            {
                Debug.rvt_assert(false, "System category of structural load cases unknown!");
            }
        }

        public bool IsVisible(LoadBase loadElement)
        {
            if (loadElement == null)
            {
                return false;
            }

            // A load with a null or empty case name counts as visible. Any other name must match a
            // stored name exactly, including case, for the load to count as visible.
            bool result = string.IsNullOrEmpty(loadElement.LoadCategoryName);
            if (!result)
            {
                result = this._visibleLoadCases.Contains(loadElement.LoadCategoryName);
            }

            return result;
        }
    }
}
