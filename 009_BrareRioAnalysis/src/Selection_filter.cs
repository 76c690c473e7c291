/*
 * Selection filters and helpers that gather structural elements for the analysis commands. Each
 * filter accepts elements by type or by analytical category and rejects every reference, so
 * picking works on whole elements only. SelectionHelper first keeps the elements already selected
 * in Revit that pass a filter. Only when none pass does it ask the user to pick, and a cancelled
 * pick gives an empty list instead of an exception.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

#endregion

namespace BrareRio.Analysis
{
    //------------------------------------------------------------------------------------------------------------------------------------
    public class ColumnFilter : ISelectionFilter
    {
        /// <summary>
        /// Accepts an analytical column itself, or any element whose analytical model is a column.
        /// An element with no analytical model falls through to false, because the as cast yields
        /// null.
        /// </summary>
        public bool AllowElement(Element el)
        {
            if (el is AnalyticalModelColumn) return true;

            var repElem = el.GetAnalyticalModel() as AnalyticalModelColumn;

            if (repElem != null) return true;
            

            return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }

    //------------------------------------------------------------------------------------------------------------------------------------
    public class BeamFilter : ISelectionFilter
    {
        private ElementCategoryFilter analyticalCategory;

        /// <summary>
        /// Built on first use and reused for every later check.
        /// </summary>
        public ElementCategoryFilter AnalyticalCategory
        {
            get
            {
                return analyticalCategory ?? (analyticalCategory = new ElementCategoryFilter(BuiltInCategory.OST_BeamAnalytical));
            }
        }

        /// <summary>
        /// A family instance is judged by its analytical model and any other element by itself. It
        /// passes only if that is an analytical stick in the analytical beam category, so the
        /// analytical stick of a column is rejected.
        /// </summary>
        public bool AllowElement(Element el)
        {
            var repElem = el is FamilyInstance ? el.GetAnalyticalModel() : el;

            return repElem is AnalyticalModelStick && AnalyticalCategory.PassesFilter(repElem);
        }
        
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }

    //------------------------------------------------------------------------------------------------------------------------------------
    public class FloorFilter : ISelectionFilter
    {
        public bool AllowElement(Element el)
        {
            if (el is Floor) return true;

            // An element without a category gives null here, which never equals the id, so it is
            // rejected.
            if (el.Category?.Id.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_FloorAnalytical) return true;


            return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }

    //------------------------------------------------------------------------------------------------------------------------------------
    public class LoadFilter : ISelectionFilter
    {
        private ElementCategoryFilter analyticalCategory;

        public ElementCategoryFilter AnalyticalCategory
        {
            get
            {
                return analyticalCategory ?? (analyticalCategory = new ElementCategoryFilter((BuiltInCategory)(-2005200)));
            }
        }

        /// <summary>
        /// Accepts any load element derived from LoadBase, with no check on its category.
        /// </summary>
        public bool AllowElement(Element el)
        {
            return el is LoadBase;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }

    //------------------------------------------------------------------------------------------------------------------------------------
    public static class SelectionHelper
    {
        /// <summary>
        /// Ids that no longer resolve to an element are dropped before the filter runs. When
        /// nothing in the current selection passes, the user picks with the same filter, and the
        /// picked ids replace the Revit selection. A null prompt is shown as an empty string.
        /// </summary>
        public static List<ElementId> GetSelected(UIDocument uiDoc, ISelectionFilter filter, string prompt)
        {
            var doc = uiDoc.Application.ActiveUIDocument.Document;

            if (filter == null)
            {
                throw new ArgumentNullException("Missing filter object or prompt string");
            }
            var _selectedIds = uiDoc.Selection.GetElementIds().Where(eId =>
            {
                var elem = doc.GetElement(eId);
                return elem != null && filter.AllowElement(elem);
            }).ToList();

            if(_selectedIds.Count == 0)
            {
                try
                {
                    _selectedIds = uiDoc.Selection.PickObjects(ObjectType.Element, filter, prompt ?? string.Empty).Select(r => r.ElementId).ToList();
                    uiDoc.Selection.SetElementIds(_selectedIds);  // add to selection
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // Cancelling the pick is turned into an empty list instead of an exception.
                    _selectedIds = new List<ElementId>();
                }
            }
            return _selectedIds;
        }
        public static List<ElementId> GetSelectedColumns(UIDocument uiDoc)
        {
            return GetSelected(uiDoc, new ColumnFilter(), LocalResources.Instance.GetString("PROMPT_PICK_COLUMNS"));
        }
        public static List<ElementId> GetSelectedBeams(UIDocument uiDoc)
        {
            return GetSelected(uiDoc, new BeamFilter(), LocalResources.Instance.GetString("PROMPT_PICK_BEAMS"));
        }

        public static List<ElementId> GetSelectedFloors(UIDocument uiDoc)
        {
            return GetSelected(uiDoc, new FloorFilter(), LocalResources.Instance.GetString("PROMPT_PICK_FLOORS"));
        }

        public static List<ElementId> GetSelectedLoads(UIDocument uiDoc)
        {
            return GetSelected(uiDoc, new LoadFilter(), LocalResources.Instance.GetString("PROMPT_SELECT_LOADS"));
        }
        /// <summary>
        /// Unlike GetSelected, this takes the current selection unfiltered and does not write
        /// picked elements back to the Revit selection.
        /// </summary>
        public static List<ElementId> GetSelectedModelElements(UIDocument uiDoc)
        {
            var _selectedIds = uiDoc.Selection.GetElementIds().ToList();
            if (_selectedIds.Count == 0)
            {
                try
                {
                    var references = uiDoc.Selection.PickObjects(ObjectType.Element, LocalResources.Instance.GetString("PROMPT_PICK_ELEMENTS"));
                    _selectedIds = references.Select(e => e.ElementId).ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // The list is still empty here, because the pick threw before any assignment,
                    // so the method returns an empty list.
                    _selectedIds.Clear();
                }
            }
            return _selectedIds;
        }
    }
}
