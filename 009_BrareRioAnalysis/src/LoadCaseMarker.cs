/*
 * Drives which structural loads show in Revit's active graphical view, based on load-case names, a
 * load category or element ids passed in through the load case service methods. The constructor
 * collects every load element, maps load-case numbers to their ids, picks up selection filters
 * left by earlier sessions by name, and strips this class's view filters so the view starts clean.
 * Load-case and category requests become hidden parameter filters on the view, previews use
 * temporary hide, and exposed elements feed a selection filter. SaveLastState, called before
 * disposal, sets CommitChangesOnDispose and can re-apply the remembered load-case filter and store
 * the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Keeps the hide and selection state of structural loads in the active view as view filters.
    /// Every filter it makes carries BrareRio_FilterToken in its name, so it can find and remove
    /// only its own filters later.
    /// </summary>
    public class LoadCaseMarker : ElementMarker, BrareRio.Analysis.UI.ILoadCaseService, IDisposable
    {
   
        /// <summary>
        /// Ids of all load instances in the document, gathered once in the constructor; loads added
        /// later are not in this list.
        /// </summary>
        List<ElementId>                 _loads;
        /// <summary>
        /// Load-case number to element id, used to turn a name such as "Dead (1)" into the id that
        /// filter rules compare against.
        /// </summary>
        Dictionary<int, ElementId>      _loadcases;
        /// <summary>
        /// Names last passed to FilterLoadCases or SignalLoadCasesSelected; null when none were
        /// given or after ExposeElements, so SaveLastState re-applies nothing.
        /// </summary>
        string[]                        _selectedLoadCases;
 
        /// <summary>
        /// Ids of the two selection filters; they stay invalid until found by name in the
        /// constructor or created on first use.
        /// </summary>
        ElementId                       _visibilityFalseFilterId = ElementId.InvalidElementId;
        ElementId                       _selectionFilterId       = ElementId.InvalidElementId;


        /// <summary>
        /// Marker put into every filter name this class creates; filters on the view whose names
        /// contain it are treated as its own and may be removed.
        /// </summary>
        string BrareRio_FilterToken { get; } = "(� BrareRio)";
        string ElementsHiddenFilterName { get { return "Loads hidden " + BrareRio_FilterToken; } }
        string SelectionFilterName { get { return "Loads selected " + BrareRio_FilterToken; } }


        /// <summary>
        /// Returns null when the active view does not allow graphics overrides or when construction
        /// throws, so callers must check for null.
        /// </summary>
        public static LoadCaseMarker Create(UIDocument ui_doc)
        {
            try
            {
                return ui_doc.ActiveGraphicalView.AreGraphicsOverridesAllowed() ? new LoadCaseMarker(ui_doc) : null;
            }
            catch (Exception e)
            {
                // Failures are asserted and logged rather than rethrown.
                string msg = string.Format("Exception: {0}\nSource: {1}\nTrace: {2}", e.Message, e.Source, e.StackTrace);

                Debug.rvt_assert(false, msg);
                Application.Instance.logError(msg);
            }
            return null;
        }

        LoadCaseMarker(UIDocument ui_doc) : base (ui_doc)
        {
            // All non-type load instances (point, line and area loads share the LoadBase class).
            _loads = new FilteredElementCollector(ui_doc.Document)
                                .WhereElementIsNotElementType()
                                .OfClass(typeof(Autodesk.Revit.DB.Structure.LoadBase))
                                .ToElementIds().ToList();
            var loadcases = new FilteredElementCollector(_doc)
                                .WhereElementIsNotElementType()
                                .OfClass(typeof(Autodesk.Revit.DB.Structure.LoadCase))
                                .Cast<Autodesk.Revit.DB.Structure.LoadCase>().ToList();

            // Load-case numbers must be unique here, since ToDictionary throws on a repeated key
            // and the exception lands in the catch of Create.
            _loadcases = loadcases.ToDictionary( lc => lc.Number, lc => lc.Id);


            // Reuses selection filters from an earlier session by exact name, so repeated runs do
            // not create duplicates.
            var filters = new FilteredElementCollector(_uiDoc.Document)
                                .WhereElementIsNotElementType()
                                .OfClass(typeof(SelectionFilterElement))
                                .Cast<SelectionFilterElement>()
                                .ToList();

            int findex = filters.FindIndex(f => f.Name == ElementsHiddenFilterName);
            if (findex > -1)
                _visibilityFalseFilterId = filters[findex].Id;

            findex = filters.FindIndex(f => f.Name == SelectionFilterName);
            if (findex > -1)
                _selectionFilterId = filters[findex].Id;

            // Runs in the constructor, so any parameter filter this class left on the view is
            // removed before new ones are applied.
            RemoveMyFiltersFromCurrentView();
        }
        public void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Stores the complement of elementIds within _loads in the "Loads hidden" selection
        /// filter, creating it on first use. Example: _loads {10, 11, 12} and elementIds {11} leave
        /// {10, 12} in the filter.
        /// </summary>
        protected void InitElementVisibilityFilter(ICollection<ElementId> elementIds)
        {
            try
            {
                using (var myTrans = new Transaction(_doc, "Create VisibilityFilterElement"))
                {
                    if (myTrans.Start() == TransactionStatus.Started)
                    {
                        if (_visibilityFalseFilterId == ElementId.InvalidElementId)
                            _visibilityFalseFilterId = SelectionFilterElement.Create(_doc, ElementsHiddenFilterName).Id;

                        var filter = _doc.GetElement(_visibilityFalseFilterId) as SelectionFilterElement;

                        // Compares by integer value so the lookup matches ids regardless of which
                        // ElementId instance was passed.
                        var hassetIds = new HashSet<int>(elementIds.Select(id => id.IntegerValue));
                        var invisible = new List<ElementId>();

                        foreach(var id in _loads)
                        {
                            if (!hassetIds.Contains(id.IntegerValue))
                                invisible.Add(id);
                        }

                        filter.SetElementIds(invisible);

                        myTrans.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a filter id that no longer resolves, is only asserted;
                // the transaction is disposed without commit.
                Debug.rvt_assert(false, e.Message);
            }
        }

        /// <summary>
        /// Replaces the contents of the "Loads selected" selection filter with elementIds, creating
        /// the filter on first use.
        /// </summary>
        protected void InitSelectionFilter(ICollection<ElementId> elementIds)
        {
            try
            {
                using (var myTrans = new Transaction(_doc, "Create SelectionFilterElement"))
                {
                    if (myTrans.Start() == TransactionStatus.Started)
                    {
                        if (_selectionFilterId == ElementId.InvalidElementId)
                            _selectionFilterId = SelectionFilterElement.Create(_doc, SelectionFilterName).Id;

                        var filter = _doc.GetElement(_selectionFilterId) as SelectionFilterElement;
                        filter.SetElementIds(elementIds);

                        myTrans.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false, e.Message);
            }
        }

        /////////////////////////////////////////////////////////////
        // ILoadCaseService implementation
        /////////////////////////////////////////////////////////////
 
        public void SignalLoadCasesSelected(IEnumerable<string> lc_names)
        {
            // A preview for the chosen load cases: selects their loads and temporarily hides all
            // others. Views that do not allow graphics overrides are skipped.
            if (!_uiDoc.ActiveGraphicalView.AreGraphicsOverridesAllowed())
                return;

            _selectedLoadCases = lc_names.Count() > 0 ? lc_names.ToArray() : null;

            // Materializes every load once so each name below can be matched against the load's
            // case number.
            var objs = _loads.Select(lid => _doc.GetElement(lid)).Cast<Autodesk.Revit.DB.Structure.LoadBase>().ToList();
            var selected    = new List<ElementId>();

            foreach(var lc in lc_names)
            {
                // Expects names of the form "Dead (1)". Splitting on the parentheses gives ["Dead
                // ", "1"], so the number is 1. A name without parentheses gives 0 and is skipped.
                // A non-numeric part also gives 0.
                var temp = lc.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
                var lcnumber = 0;
                if (temp.Count() > 1) int.TryParse(temp[1], out lcnumber);

                if (lcnumber != 0)
                {
                    // Loads without a load case count as number 0 and so never match, since 0 is
                    // skipped above.
                    selected.AddRange(objs.Where(l => (l.LoadCase?.Number ?? 0) == lcnumber).Select(l => l.Id));
                }
            }

            // Loads not matched by any name; these are the ones hidden in the preview.
            var elbenor_hidden = objs.Where(l => !selected.Contains(l.Id)).Select(l => l.Id).ToList();

            // Clears the previous view state before the new temporary hide is applied.
            ResetViewProperties();
            using (Transaction t = new Transaction(_doc))
            {
                t.Start("Preview");

                // An active temporary hide/isolate from a previous preview is switched off first,
                // so previews do not pile up.
                if (_uiDoc.ActiveGraphicalView.IsTemporaryHideIsolateActive())
                    _uiDoc.ActiveGraphicalView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);

                // Nothing is hidden when no load matched (avoids hiding every load) or when every
                // load matched (nothing to hide).
                if (selected.Count > 0 && elbenor_hidden.Count > 0)
                    _uiDoc.ActiveGraphicalView.HideElementsTemporary(elbenor_hidden);

                t.Commit();
            }
            // Runs after the commit; an empty list clears the current selection.
            _uiDoc.Selection.SetElementIds(selected);
        }


        /// <summary>
        /// Applies a permanent hidden parameter filter for the named load cases and remembers the
        /// names for SaveLastState; an empty list removes this class's filters and forgets the
        /// names.
        /// </summary>
        public void FilterLoadCases(IEnumerable<string> lc_names)
        {
            SetLoadcaseFilter(lc_names);

            _selectedLoadCases = lc_names.Count() > 0 ? lc_names.ToArray() : null;
        }
        /// <summary>
        /// The "Category=" prefix is what SetLoadcaseFilter looks for to build a category filter
        /// instead of a load-case filter.
        /// </summary>
        public void FilterLoadCategory(string category)
        {
            SetLoadcaseFilter(new string[] {"Category=" + category });
        }

        /// <summary>
        /// The strings are unique ids resolved through the document. An empty list resets the view;
        /// otherwise every other load goes into the hidden selection filter and the base class
        /// shows the given ones.
        /// </summary>
        public void ExposeElements(IEnumerable<string> uniqueIds)
        {
            if (uniqueIds == null)
                throw new ArgumentNullException("uniqueIds");

            if (uniqueIds.Count() == 0)
            {
                ResetViewProperties();
            }
            else
            {
                InitElementVisibilityFilter(uniqueIds.Select(uid => _doc.GetElement(uid).Id).ToArray());

                // The base class is given the hidden filter's id only once; later calls keep the
                // first value.
                if (OnExposeVisibilityFalseFilterId == ElementId.InvalidElementId)
                {
                    OnExposeVisibilityFalseFilterId = _visibilityFalseFilterId;
                }
                base.ExposeElements(uniqueIds);
            }

            // Load-case state is dropped, so SaveLastState will not put a load-case filter back
            // over the exposed elements.
            _selectedLoadCases = null;
        }

        /// <summary>
        /// With true, the last load-case filter is re-applied and the current selection is stored
        /// in the selection filter before the base class is told to commit on dispose; with false,
        /// only the flag is cleared.
        /// </summary>
        public void SaveLastState(bool yesno)
        {
            if (yesno)
            {
                if (_selectedLoadCases != null)
                {
                    SetLoadcaseFilter(_selectedLoadCases);
                }
                    
                if (_uiDoc.Selection.GetElementIds().Count() > 0)
                {
                    InitSelectionFilter(_uiDoc.Selection.GetElementIds());
                }
            }
            CommitChangesOnDispose = yesno;
        }
    

        /// <summary>
        /// Builds or reuses a parameter filter named after the requested load cases or category,
        /// adds it to the active view and sets it invisible, so the matching loads are hidden.
        /// Empty or blank input removes this class's filters instead.
        /// </summary>
        void SetLoadcaseFilter(IEnumerable<string> loadcases)
        {
            if (loadcases == null)
                throw new ArgumentNullException("loadcases");

            var current_view = _uiDoc.ActiveGraphicalView;
            if (!current_view.AreGraphicsOverridesAllowed())
                return;

            using (Transaction t = new Transaction(_doc, "Load case filter"))
            {
                if (t.Start() == TransactionStatus.Started)
                {
                    // This class's filters currently on the view, found by the marker in their
                    // names.
                    var elbenor_filters = current_view.GetFilters().Where(fid => (_doc.GetElement(fid) as FilterElement).Name.Contains(BrareRio_FilterToken)).ToList();
 

                    // A single blank name is enough to take this path and clear all of this
                    // class's filters.
                    if (loadcases.Count() == 0 || loadcases.Any(l => string.IsNullOrWhiteSpace(l)))
                    {
                        if (elbenor_filters.Count > 0)
                            elbenor_filters.ForEach( fid => current_view.RemoveFilter(fid));

                        _doc.Regenerate();

                        t.Commit();
                        return;
                    }

                    // Example: ["Dead (1)", "Live (2)"] gives "Loads but Dead (1), Live (2)" plus
                    // the marker. Only the first name is trimmed, and the name doubles as the key
                    // used to find an existing filter.
                    var filter_name_builder = new StringBuilder(64);
                    filter_name_builder.Append("Loads but ");
                    filter_name_builder.Append(loadcases.First().Trim());

                    foreach (var lcname in loadcases.Skip(1))
                        filter_name_builder.Append(", ").Append(lcname);

                    filter_name_builder.Append(" ").Append(BrareRio_FilterToken);

                    var filter_name                     = filter_name_builder.ToString();
                    var id                              = new ElementId(BuiltInParameter.LOAD_CASE_ID);
                    // Searched in the upper-cased name, so "Category=" is found in any letter
                    // case.
                    var iCategory                       = filter_name.ToUpper().IndexOf("CATEGORY=");

                    // The filter hides loads of these categories; for a category request the
                    // requested one is taken out so that only it stays visible.
                    var categoryIds = new List<ElementId>
                        {
                            new ElementId( (int) BuiltInCategory.OST_PointLoads),
                            new ElementId( (int) BuiltInCategory.OST_LineLoads),
                            new ElementId( (int) BuiltInCategory.OST_AreaLoads)
                        };

                    if (iCategory >= 0)
                    {
                        // Example: "Loads but Category=LineLoad" plus the marker gives the words
                        // "LineLoad" and the marker's parts; "LINELOAD" removes line loads, so
                        // point and area loads are hidden. An unknown word clears the list, and no
                        // new filter is created below.
                        var words = filter_name.Substring(iCategory + "CATEGORY=".Length).Split(new char[] { ' '}, StringSplitOptions.RemoveEmptyEntries);

                        if (words.Length > 0)
                        {
                            switch (words[0].ToUpper())
                            {
                                case "POINTLOAD":
                                    categoryIds.RemoveAt(0);
                                    break;
                                case "LINELOAD":
                                    categoryIds.RemoveAt(1);
                                    break;

                                case "AREALOAD":
                                    categoryIds.RemoveAt(2);
                                    break;
                                default:
                                    categoryIds.Clear();
                                    break;
                            }
                        }
                    }


                    var filters = new FilteredElementCollector(_uiDoc.Document)
                                    .WhereElementIsNotElementType()
                                    .OfClass(typeof(ParameterFilterElement))
                                    .Cast<ParameterFilterElement>()
                                    .ToList();

                    // pfilter ends true only when a filter with the same name already exists with
                    // exactly the same categories and one rule per name, each on LOAD_CASE_ID and
                    // each passed by every named load case element.
                    var pfilter         = false;
                    var parameterFilter = filters.FirstOrDefault(f => f.Name == filter_name);
                    if (parameterFilter != null)
                    {
                        var currentCategoryIds = parameterFilter.GetCategories();

                        pfilter = (currentCategoryIds.Count == categoryIds.Count);

                        if (pfilter && categoryIds.Count > 0)
                        {
                            foreach(var c in categoryIds)
                            {
                                pfilter &= currentCategoryIds.Contains(c);
                            }
                        }

                        if (pfilter)
                        {
                            var peFilter = parameterFilter.GetElementFilter() as ElementParameterFilter;
                            var rules = peFilter?.GetRules();

                            // A filter without an element filter counts as having 0 rules.
                            pfilter = (rules?.Count ?? 0) == loadcases.Count();

                            if (pfilter && loadcases.Count() > 0)
                            {
                                foreach (var lcname in loadcases)
                                {
                                    ElementId loadcaseid;
                                    if (_loadcases.TryGetValue( ExtractLoadCaseNumber(lcname), out loadcaseid))
                                    {
                                        var loadcase = _doc.GetElement(loadcaseid);
                                        foreach(var r in rules)
                                        {
                                            var id_prop = r.GetRuleParameter();

                                            pfilter &= id_prop == id;
                                            if (pfilter)
                                            {
                                                pfilter &= r.ElementPasses(loadcase);
                                            }
                                        }
                                        if (!pfilter)
                                            break;
                                    }
                                    else
                                    {
                                        // A name whose number is not a known load case makes the
                                        // existing filter unusable, so it is rebuilt below.
                                        pfilter = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }


                    if (pfilter)
                    {
                        // A matching filter already on the view needs no change.
                        if (!current_view.IsFilterApplied(parameterFilter.Id))
                        {
                            // Removes only own filters of the same kind: category filters when a
                            // category is requested, load-case filters otherwise. So one category
                            // filter and one load-case filter can be on the view together.
                            elbenor_filters.ForEach(fid =>
                            {
                                var pf = _doc.GetElement(fid) as FilterElement;
                                bool treatCategories = (iCategory >= 0);
                                if ( pf.Name.ToUpper().Contains("CATEGORY=")  ? treatCategories : !treatCategories)
                                    current_view.RemoveFilter(fid);
                            });

                            current_view.AddFilter(parameterFilter.Id);
                            current_view.SetFilterVisibility(parameterFilter.Id, false);

                            _doc.Regenerate();
                        }
                    }
                    else
                    {
                        elbenor_filters.ForEach(fid =>
                        {
                            var pf = _doc.GetElement(fid) as FilterElement;
                            bool treatCategories = (iCategory >= 0);
                            if ( pf.Name.ToUpper().Contains("CATEGORY=")  ? treatCategories : !treatCategories)
                                current_view.RemoveFilter(fid);
                        });

                        if (categoryIds.Count > 0)
                        {
                            try
                            {
                                // The old filter with the same name is deleted before creating the
                                // new one.
                                if (parameterFilter != null)
                                    _doc.Delete(parameterFilter.Id);

                                ParameterFilterElement pf = ParameterFilterElement.Create(_doc, filter_name, categoryIds);

                                if (iCategory < 0)
                                {
                                    // One not-equals rule per known load case. The rules of an
                                    // ElementParameterFilter must all pass, so the filter matches
                                    // loads whose case is none of the named ones, and hiding it
                                    // leaves only the named cases visible.
                                    var fr_rules = new List<FilterRule>(loadcases.Count());
                                    foreach (var lcname in loadcases)
                                    {
                                        ElementId loadcaseid;
                                        if  (_loadcases.TryGetValue(ExtractLoadCaseNumber(lcname), out loadcaseid))
                                        { 
                                            fr_rules.Add(ParameterFilterRuleFactory.CreateNotEqualsRule(id, loadcaseid));
                                        }
                                    }

                                    // Example: "Dead (1) " ends in a blank, ExtractLoadCaseNumber
                                    // returns 0, no rule is made, and the transaction is rolled
                                    // back so no empty filter stays in the document.
                                    if (fr_rules.Count == 0)
                                    {
                                        var msg  = "LoadCase Filter is Empty! Propably the name of the LoadCase ends with a blank";
                                        Debug.rvt_assert(false, msg);
                                        Application.Instance.logWarning(msg);

                                        t.RollBack();
                                        return;
                                    }

                                    var peFilter = new ElementParameterFilter(fr_rules);
                                    pf.SetElementFilter(peFilter);
                                }

                                // A category filter gets no element filter, so it matches every
                                // load in its categories.
                                current_view.AddFilter(pf.Id);
                                current_view.SetFilterVisibility(pf.Id, false);
                            }
                            catch (Exception ex)
                            {
                                string msg = string.Format("Exception: {0}\nSource: {1}\nTrace: {2}", ex.Message, ex.Source, ex.StackTrace);

                                Debug.rvt_assert(false, msg);
                                Application.Instance.logError(msg);

                                t.RollBack();
                                return;
                            }
                        }
                    }

                    // A failed commit is followed by a rollback so the transaction does not stay
                    // open.
                    if (t.Commit() != TransactionStatus.Committed)
                        t.RollBack();
                }
            }
        }

        /// <summary>
        /// Removes every filter carrying the marker from the active view in one transaction; it
        /// regenerates only when something was removed.
        /// </summary>
        void RemoveMyFiltersFromCurrentView()
        {
            var current_view = _uiDoc.ActiveGraphicalView;

            if (!current_view.AreGraphicsOverridesAllowed())
                return;


            using (Transaction t = new Transaction(_doc, "Load case filter"))
            {
                if (t.Start() == TransactionStatus.Started)
                {
                    var elbenor_filters = current_view.GetFilters().Where( fid => (_doc.GetElement(fid) as FilterElement).Name.Contains(BrareRio_FilterToken)).ToList();
                    if (elbenor_filters.Count > 0)
                    {
                        elbenor_filters.ForEach(fid =>
                        {
                            current_view.RemoveFilter(fid);
                        });

                        _doc.Regenerate();
                    }

                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Reads the number in the last parentheses. Example: "Dead (12)" gives the text after '('
        /// as "12)", trimmed to "12", so 12. A name beginning with '(' or without one, or whose
        /// text after the last '(' ends in anything but ')', gives 0.
        /// </summary>
        int ExtractLoadCaseNumber(string loadcaseName)
        {
            if (!string.IsNullOrWhiteSpace(loadcaseName))
            {
                var ii = loadcaseName.LastIndexOf('(');
                int lc = 0;

                if (ii > 0 && int.TryParse(loadcaseName.Substring(ii + 1).Trim(new char[] { ')'}), out lc))
                {
                    return lc;
                }
            }
            return 0;
        }
    }
}
