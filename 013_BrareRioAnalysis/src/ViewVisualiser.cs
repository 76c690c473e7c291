/*
 * Draws structural analysis results onto a single Revit view through the view's
 * SpatialFieldManager and toggles a temporary "optimized" view mode for that view. ViewVisualiser
 * is bound to a view and its display config by InitVisualiser, which also resets the snapshot of
 * the last drawn state. VisualiseResults then requests mesh and case results from ResultsProvider,
 * maps view elements to their host elements, and redraws only when shouldVisualise finds a
 * difference from that snapshot. Legend and presentation settings are refreshed on every call that
 * reaches them. AnalysisResultSchemaWrapper pairs a result schema with its style and the index
 * returned when the schema is registered with the manager.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Texts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrareRio.Analysis
{
    public class ViewVisualiser
    {
        public View View { get; private set; }

        public ResultsDisplayConfigContentDlgData ConfigData { get; private set; }

        private View _parentView;
        /// <summary>
        /// Getter drops the cached view once Revit reports it invalid (for example deleted), so
        /// callers get null rather than a dead reference; the setter mirrors the view's UniqueId
        /// into the config, or an empty string for null, and therefore needs ConfigData assigned
        /// first.
        /// </summary>
        public View ParentView
        { 
            get
            {
                if (_parentView != null && !_parentView.IsValidObject)
                {
                    _parentView = null;
                }
                return _parentView;
            }
            set
            {
                _parentView = value;
                ConfigData.AttachedViewGuidParent = _parentView != null ? _parentView.UniqueId : String.Empty;
            }
        }

        private SpatialFieldManager _sfm;
        private ResultSchemaManager _schemaManager;

        /// <summary>
        /// Snapshot of the inputs of the last redraw, compared field by field in shouldVisualise;
        /// InitVisualiser resets them to null, -1 or Unset so the first comparison differs for any
        /// real case id or non-negative count.
        /// </summary>
        private ResultSource _lastResultSource;
        private string _lastCdbPathResPackGuid;
        private TimeStampCdb _lastCdbTimeStamp;
        private int _lastCase;
        private int _lastResultCount;
        private int _lastElementCount;

        public ViewVisualiser(View view, ResultsDisplayConfigContentDlgData config)
        {
            // Created before InitVisualiser because InitVisualiser calls ClearContent, which
            // clears the schema manager.
            _schemaManager = new ResultSchemaManager(this);

            InitVisualiser(view, config);
        }
    
        public void InitVisualiser(View view, ResultsDisplayConfigContentDlgData config)
        {
            View = view;
            // ConfigData must be set before ParentView is assigned below, since the ParentView
            // setter writes into it.
            ConfigData = config;

            // The parent is only resolved when an id was stored; if the id no longer points to a
            // View the cast yields null and the setter writes an empty id back into the config.
            if (!String.IsNullOrEmpty(config.AttachedViewGuidParent))
            {
                ParentView = view.Document.GetElement(config.AttachedViewGuidParent) as View;
            }

            // The manager must exist before ClearContent so both the schemas and any leftover
            // fields on the view are cleared.
            initSpatialFieldManager();
            ClearContent();

            _lastResultSource = ResultSource.Cdb;
            _lastCdbPathResPackGuid = null;
            _lastCase = -1;
            _lastCdbTimeStamp = TimeStampCdb.Unset;
            _lastResultCount = -1;
            _lastElementCount = -1;
        }

        private void initSpatialFieldManager()
        {
            // Reuses the view's existing manager when there is one; a new one is created with one
            // measurement only if the view allows analysis display, otherwise _sfm stays null and
            // VisualiseResults returns without drawing.
            _sfm = SpatialFieldManager.GetSpatialFieldManager(View);
            if (_sfm == null && View.AllowsAnalysisDisplay())
            {
                _sfm = SpatialFieldManager.CreateSpatialFieldManager(View, 1);
            }
        }

        public void ClearContent()
        {
            // Clears schemas even when the manager is missing or invalid, so the next redraw
            // starts with no registered schemas.
            _schemaManager.Clear();

            if (_sfm != null && _sfm.IsValidObject)
            {
                _sfm.Clear();
            }

            // Leaving an optimized view mode on after clearing is undone here; OptimizeViewDisable
            // runs its own transaction and swallows failures, so a failed reset leaves the mode
            // enabled.
            if (View.IsTemporaryViewPropertiesModeEnabled())
            {
                OptimizeViewDisable();
            }
        }

        public void SerializeConfigToView()
        {
            ConfigData.SerializeToElement(View);
        }

        public void VisualiseResults(ResultSource resultSource, string cdbPathResPackGuid, CaseType caseType, int caseId, string modelName = "", string caseName = "")
        {
            // get all elements in view
            FilteredElementCollector collector = new FilteredElementCollector(View.Document, View.Id);
            // The collector is scoped to the view id, so only elements visible in this view are
            // considered.
            IList<Element> elements = collector.ToElements();

            // visualise
            VisualiseResults(resultSource, cdbPathResPackGuid, caseType, caseId, elements, modelName, caseName);
        }

        public void VisualiseResults(ResultSource resultSource, string cdbPathResPackGuid, CaseType caseType, int caseId, IList<Element> elements, string modelName = "", string caseName = "")
        {
            // make sure we have a valid sfm (sfm might have become invalid or lost after doc regeneration)
            if (_sfm == null || !_sfm.IsValidObject)
            {
                // Reinitialising and clearing together keeps the schema manager consistent with
                // the replacement manager.
                initSpatialFieldManager();
                ClearContent();
            }
            // Still null when the view does not allow analysis display; nothing is drawn and the
            // legend is not touched.
            if (_sfm == null || !_sfm.IsValidObject)
            {
                return;
            }

            // Brought in line with the manager's current content before HasSomethingChanged
            // compares it with the config.
            _schemaManager.SyncSpatialFieldManagerContent(_sfm);

            // get display config
            ResultsDisplayConfig displayConfig = ConfigData.GetConfig();

            // get mesh and result data we want to display from request

            Dictionary<GlobalResultType, ResultsBase> resultsRequested = new Dictionary<GlobalResultType, ResultsBase>();

            if (ConfigData.ShowMesh)
            {
                // The mesh is requested with case id 0 and only when the config asks for it.
                ResultsBase meshResults = ResultsProvider.Instance.RequestResult(View.Document, resultSource, cdbPathResPackGuid, GlobalResultType.Mesh, 0, View);
                if (meshResults != null)
                {
                    resultsRequested.Add(GlobalResultType.Mesh, meshResults);
                }
            }

            // get global result
            GlobalResultType queryResultResultType = ResultsProvider.MapCaseTypeToGlobalResultType(caseType);
            // A null result leaves the dictionary without this key, so the legend footer then
            // shows no case line.
            ResultsBase queryResults = ResultsProvider.Instance.RequestResult(View.Document, resultSource, cdbPathResPackGuid, queryResultResultType, caseId, View);
            if (queryResults != null)
            {
                resultsRequested.Add(queryResultResultType, queryResults);
            }

            // get all actual result objects as list
            List<ResultsBase> resList = resultsRequested.Values.ToList();

            // get count of all results
            int resultCount = 0;
            // The summed count is a cheap change signal: e.g. mesh 120 plus case 120 gives 240,
            // and any change in either total triggers a redraw.
            foreach (ResultsBase res in resList)
            {
                resultCount += res.Count;
            }

            // get all RVT element

            Dictionary<string, Element> allElements = new Dictionary<string, Element>();
            // Each element is mapped to the element that carries the results: analytical models to
            // their physical element, boundary conditions and model curves to themselves,
            // everything else is skipped.
            foreach (Element el in elements)
            {
                Element elementHost = null;
                if (el is AnalyticalModel)
                {
                    // analytical model element
                    elementHost = View.Document.GetElement((el as AnalyticalModel).GetElementId());
                }
                else if (el is BoundaryConditions)
                {
                    // boundary condition element
                    elementHost = el;
                }
                else if (el is ModelCurve)
                {
                    // modelcurve element, for example analysismodel in autodesk advanced steel
                    elementHost = el;
                }
                // Keying by UniqueId removes duplicates, e.g. two entries resolving to the same
                // host give one entry and an element count of 1.
                if (elementHost != null
                    && !allElements.ContainsKey(elementHost.UniqueId))
                {
                    allElements.Add(elementHost.UniqueId, elementHost);
                }
            }

            // check if we should display
            if (shouldVisualise(displayConfig, resultSource, cdbPathResPackGuid, caseId, resultCount, allElements.Count))
            {
                // The snapshot is saved before drawing; the timestamp is read again here rather
                // than reused from shouldVisualise.
                _lastResultSource = resultSource;
                _lastCdbPathResPackGuid = cdbPathResPackGuid;
                _lastCase = caseId;
                _lastCdbTimeStamp = ResultsProvider.Instance.GetTimeStamp(View.Document, resultSource, cdbPathResPackGuid);
                _lastResultCount = resultCount;
                _lastElementCount = allElements.Count;

                // visualise
                _sfm.Clear();
                // Clear, refill and register run in this order so the schema indices looked up per
                // element come from the fresh registration on the cleared manager.
                _schemaManager.ReFillFromConfig(displayConfig);
                _schemaManager.RegisterSchemas(_sfm);

                foreach (Element el in allElements.Values)
                {
                    visualiseElementResults(el, displayConfig, resList);
                }
            }

            // assign our properties that are not depending on results
            _schemaManager.AssignPresentationProperties(resultsRequested, _sfm);

            // assign footer
            assignLegendFooter(resultsRequested, modelName, caseName);
        }

        /// <summary>
        /// Checks run in order and the first difference returns true; only when config, source,
        /// data path, case, timestamp, result count and element count all match is the redraw
        /// skipped.
        /// </summary>
        private bool shouldVisualise(ResultsDisplayConfig config, ResultSource resultSource, string cdbPathResPackGuid, int caseId, int resultCount, int elementCount)
        {
            // check if config has changed
            if (_schemaManager.HasSomethingChanged(config))
            {
                return true;
            }

            // check if data results type has changed
            if (_lastResultSource != resultSource)
            {
                return true;
            }

            // check if cdb changed
            if (_lastCdbPathResPackGuid != cdbPathResPackGuid)
            {
                return true;
            }

            // check if case has changed
            if (_lastCase != caseId)
            {
                return true;
            }

            // check if cdb timestamp changed
            if (resultSource == ResultSource.Cdb
                && _lastCdbTimeStamp != ResultsProvider.Instance.GetTimeStamp(View.Document, resultSource, cdbPathResPackGuid))
            {
                return true;
            }

            // check if our result data has changed
            if (_lastResultCount != resultCount)
            {
                return true;
            }
            // check if the amount of collected elements has changed
            if (_lastElementCount != elementCount)
            {
                return true;
            }

            // ... everything seems fine, do not visualise
            return false;
        }

        /// <summary>
        /// Each result set (mesh and case) is looked up by the host's UniqueId; sets with no entry
        /// for the element pass null, which visualiseElementResult ignores.
        /// </summary>
        private void visualiseElementResults(Element el, ResultsDisplayConfig cfg, List<ResultsBase> resList)
        {
            // get data object for each category that is present on this element
            foreach (ResultsBase genRes in resList)
            {
                ElementResults elementResults = genRes.GetElementResults(el.UniqueId);

                // visualise
                visualiseElementResult(elementResults, cfg);
            }
        }

        private void visualiseElementResult(ElementResults elementResults, ResultsDisplayConfig cfg)
        {
            if (elementResults != null)
            {
                IEnumerable<CategoryType> results = elementResults.GetCategories();
                foreach (CategoryType catType in results)
                {
                    // For each category present on the element, only the result and display type
                    // combinations the config enables are drawn.
                    IEnumerable<(ResultType, DisplayType, DisplayValue, ResultTypeStyle)> typeConfigs = cfg.GetDisplayConfig(catType);
                    foreach ((ResultType, DisplayType, DisplayValue, ResultTypeStyle) typeConfig in typeConfigs)
                    {
                        // find element result with result type and display type
                        ElementResult elRes = elementResults.GetElementResult(catType, typeConfig.Item1, typeConfig.Item2);

                        // assign to our spatial field
                        if (elRes != null)
                        {
                            int schemaIndex = _schemaManager.GetRegisteredSchemaIndex(catType, typeConfig.Item1, typeConfig.Item2, typeConfig.Item3);
                            // -1 means no schema was registered for this combination, so that
                            // result is silently not drawn.
                            if (schemaIndex != -1)
                            {
                                elRes.AddResult(_sfm, typeConfig.Item3, schemaIndex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Legend flags are only written when they differ from the current value; the description
        /// is never shown because showFooter is constant false.
        /// </summary>
        private void assignLegendFooter(Dictionary<GlobalResultType, ResultsBase> results, string modelName, string caseName)
        {
            // show footer with model and case name
            const bool showFooter = false;

            if (_sfm.LegendShowConfigurationName != ConfigData.ShowLegend)
            {
                _sfm.LegendShowConfigurationName = ConfigData.ShowLegend;
            }
            if (_sfm.LegendShowDescription != showFooter)
            {
                _sfm.LegendShowDescription = showFooter;
            }

            // When the configuration name is hidden the measurement name is not rewritten and
            // keeps its previous text.
            if (!_sfm.LegendShowConfigurationName && !showFooter)
                return;

            // format legend string
            string footerInfo = TextResources.Instance.GetString("PROP_DATASOURCE") + ": " + modelName + "\n";

            // Example: model "M1" with load case 3 named "G" gives the data source label ": M1", a
            // newline, then the load case label " 3: G"; the same caseName is used for load and
            // design cases.
            if (results.Any())
            {
                var cases = results.Where(r => r.Key == GlobalResultType.Loadcase).Select(r => r.Value as CaseResults).Where(r => r != null);
                if (cases.Any())
                {
                    footerInfo += TextResources.Instance.GetString("STR_LOADCASE") + " " + cases.First().CaseId + ": " + caseName;
                }
                var designCases = results.Where(r => r.Key == GlobalResultType.Designcase).Select(r => r.Value as CaseResults).Where(r => r != null);
                if (designCases.Any())
                {
                    footerInfo += TextResources.Instance.GetString("STR_DESIGNCASE") + " " + designCases.First().CaseId + ": " + caseName;
                }
            }

            // One name is given, matching the single measurement the manager was created with.
            _sfm.SetMeasurementNames(new List<string> { footerInfo });
        }

        /// <summary>
        /// Does nothing on views that cannot use temporary view properties; otherwise it brings the
        /// mode in line with the OptimizeView setting, switching only when the current state
        /// differs.
        /// </summary>
        public void CheckViewOptimization()
        {
            if (!View.CanEnableTemporaryViewPropertiesMode())
                return;

            if (ConfigData.OptimizeView && !View.IsTemporaryViewPropertiesModeEnabled())
            {
                optimizeViewEnable();
            }
            else if (!ConfigData.OptimizeView && View.IsTemporaryViewPropertiesModeEnabled())
            {
                OptimizeViewDisable();
            }
        }

        /// <summary>
        /// The template depends on the view kind: 3D views use the 3D result template, plans and
        /// sections the 2D one; other views or a missing template leave the view unchanged.
        /// </summary>
        private void optimizeViewEnable()
        {
            ElementId templateId = null;
            if (View is View3D)
            {
                templateId = RevitElementCreationHelper.GetResultViewTemplate3D(View.Document);
            }
            else if (View is ViewPlan || View is ViewSection)
            {
                templateId = RevitElementCreationHelper.GetResultViewTemplate2D(View.Document);
            }
            if (templateId == null || templateId == ElementId.InvalidElementId)
                return;

            using (Transaction t = new Transaction(View.Document))
            {
                // success turns false when enabling reports failure, the commit does not end
                // Committed, or anything throws, and the transaction is then rolled back if it had
                // started.
                bool success = true;
                try
                {
                    t.Start("Optimizing view");

                    success = View.EnableTemporaryViewPropertiesMode(templateId);

                    // has to be set after enable view template
                    View.TemporaryViewModes.CustomTitle = TextResources.Instance.GetString("TXT_RESULTVIEW_VIEWMODE_CAPTION");
                    // The custom title doubles as the marker OptimizeViewDisable checks before
                    // undoing the mode.
                    View.TemporaryViewModes.CustomColor = new Color(0, 171, 245);

                    success &= t.Commit() == TransactionStatus.Committed;
                }
                catch (Exception)
                {
                    success = false;
                }

                if (!success && t.HasStarted())
                {
                    t.RollBack();
                }
            }

        }

        /// <summary>
        /// Only undoes the mode when the view still carries this add-in's caption, then disables
        /// temporary view properties and removes the title and color customization in one
        /// transaction, rolling back on failure.
        /// </summary>
        public void OptimizeViewDisable()
        {
            // dont disable, if another addin changed our optimized view mode
            if (View.TemporaryViewModes.CustomTitle != TextResources.Instance.GetString("TXT_RESULTVIEW_VIEWMODE_CAPTION"))
                return;

            using (Transaction t = new Transaction(View.Document))
            {
                bool success = true;
                try
                {
                    t.Start("Resetting optimized view");

                    View.DisableTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties);
                    View.TemporaryViewModes.RemoveCustomization();

                    success = t.Commit() == TransactionStatus.Committed;
                }
                catch (Exception)
                {
                    success = false;
                }

                if (!success && t.HasStarted())
                {
                    t.RollBack();
                }
            }
        }
    }

    /// <summary>
    /// Holds one schema with its style; SpatialFieldIndex is 0 until RegisterSchema runs and must
    /// be refreshed by registering again after the manager is cleared or replaced.
    /// </summary>
    public class AnalysisResultSchemaWrapper
    {
        public AnalysisResultSchema ResultSchema { get; set; }
        public int SpatialFieldIndex { get; set; }
        public ResultTypeStyle ResultStyle { get; set; }

        public AnalysisResultSchemaWrapper(AnalysisResultSchema schema, ResultTypeStyle resultStyle)
        {
            ResultSchema = schema;
            ResultStyle = resultStyle;
        }

        public void RegisterSchema(SpatialFieldManager sfm)
        {
            // The returned index is what results are later added under on this manager.
            SpatialFieldIndex = sfm.RegisterResult(ResultSchema);
        }
    }
}
