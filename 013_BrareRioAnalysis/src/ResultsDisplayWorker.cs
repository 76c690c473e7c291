/*
 * Shows analysis results in Revit views and keeps the result-selection combo boxes of the view
 * dialogs filled, with one worker per document. The static entry points take (UIApplication,
 * object) and run in a Revit context. They find each view's ViewVisualiser and the document's
 * worker, then drive the worker in a fixed order: find sources, check their cases, build combo
 * items and status dots, fill each view's config, ask ResultsProvider to update the selected
 * sources, and repaint. Sources are CDB paths plus, in experimental mode only, result packages. A
 * config's SelectedSystemIndex counts the CDBs first and the packages after them. The loading
 * callbacks recolour the dots while results load.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Ellipse = System.Windows.Shapes.Ellipse;

namespace BrareRio.Analysis
{
    /// <summary>
    /// based on document, view
    /// </summary>
    public class ResultsDisplayWorker
    {
        #region fields, properties
        public Document Doc { get; }

        /// <summary>
        /// Maps CDB name to CDB path. The dictionary's enumeration order defines the system indices
        /// 0..n-1.
        /// </summary>
        Dictionary<string, string> _namePathMapCdb;
        /// <summary>
        /// Maps result package guid to display name. Packages take the system indices after the
        /// CDBs.
        /// </summary>
        Dictionary<string, string> _guidNameMapResultPackage;
        List<ComboBoxItem> _systemItems;
        /// <summary>
        /// Keyed by system index, then by case type. A source in error gets an empty inner
        /// dictionary.
        /// </summary>
        Dictionary<int, Dictionary<CaseType, List<ComboBoxItem>>> _caseItems;
        Dictionary<string, Ellipse> _systemDots;
        /// <summary>
        /// Keyed by (CDB path or package guid, case type, case id), so the loading callbacks can
        /// find a case's dot.
        /// </summary>
        Dictionary<(string, CaseType, int), Ellipse> _caseDots;
        /// <summary>
        /// Sources whose case check failed. They get a red dot, and ResultsProvider.Update is not
        /// called for them.
        /// </summary>
        SortedSet<(ResultSource, string)> _errorSources;

        private static Brush _isEmptyBrush;
        /// <summary>
        /// The brushes are created on first use and shared by all workers. Dots start transparent,
        /// turn gray while loading, turn to the shared logo-blue brush when loaded, and turn red on
        /// error.
        /// </summary>
        private static Brush IsEmptyBrush => _isEmptyBrush ?? (_isEmptyBrush = Brushes.Transparent);
        private static Brush _isLoadingBrush;
        private static Brush IsLoadingBrush => _isLoadingBrush ?? (_isLoadingBrush = Brushes.Gray);
        private static Brush _isLoadedBrush;
        private static Brush IsLoadedBrush => _isLoadedBrush ?? (_isLoadedBrush = WPF.PublicResources.GetBrush("BrarerioLogoBlueBrush"));
        private static Brush _isErrorBrush;
        private static Brush IsErrorBrush => _isErrorBrush ?? (_isErrorBrush = Brushes.Red);

        /// <summary>
        /// Read from the registry once per process and cached. A registry change takes effect only
        /// after a restart.
        /// </summary>
        private static bool? _isExperimental;

        private static bool IsExperimental
        {
            get
            {
                if (!_isExperimental.HasValue)
                {
                    _isExperimental = Registry.isExperimentalModeEnabled("Software\\BrareRio\\FEAX");
                }
                return _isExperimental.Value;
            }
        }
        #endregion fields, properties

        #region constructor
        /// <summary>
        /// Starts with empty collections, so lookups and callbacks work before any discovery has
        /// run.
        /// </summary>
        public ResultsDisplayWorker(Document doc)
        {
            Doc = doc;

            _namePathMapCdb = new Dictionary<string, string>();
            _guidNameMapResultPackage = new Dictionary<string, string>();
            _systemItems = new List<ComboBoxItem>();
            _caseItems = new Dictionary<int, Dictionary<CaseType, List<ComboBoxItem>>>();
            _systemDots = new Dictionary<string, Ellipse>();
            _caseDots = new Dictionary<(string, CaseType, int), Ellipse>();
            _errorSources = new SortedSet<(ResultSource, string)>();
        }
        #endregion constructor

        #region public methods
        public static void ClearVisualisationContentActiveView(UIApplication app, object data)
        {
            var activeView = app.ActiveUIDocument.ActiveGraphicalView;
            var viewVisualiser = ResultsVisualiser.Instance.GetVisualiserForView(activeView);

            // When the view has no visualiser, nothing happens.
            viewVisualiser?.ClearContent();
        }

        /// <summary>
        /// Refreshes the active view. If that view is a sheet, the views placed on it through
        /// viewports are refreshed too, each only once.
        /// </summary>
        public static void UpdateVisibleResultViews(UIApplication app, object data)
        {
            try
            {
                Document doc = app.ActiveUIDocument?.Document;
                if (doc == null) return;

                View activeView = app.ActiveUIDocument?.ActiveGraphicalView;
                if (activeView == null) return;

                List<View> viewsToDisplayResults = new List<View> { activeView };
                #region viewsportviews
                // Views are collected by UniqueId, so a view reached both directly and through a
                // viewport is processed once.
                Dictionary<string, View> viewMap = new Dictionary<string, View>();
                foreach (View view in viewsToDisplayResults)
                {
                    if (!viewMap.ContainsKey(view.UniqueId))
                        viewMap.Add(view.UniqueId, view);
                }
                Dictionary<string, View> collectedViewPortViews = new Dictionary<string, View>();
                foreach (View view in viewMap.Values)
                {
                    if (view is ViewSheet)
                    {
                        ViewSheet viewsheet = view as ViewSheet;

                        // Each viewport id is resolved to its Viewport element and then to the
                        // view it shows.
                        var viewPortViews = from viewPortId in viewsheet.GetAllViewports()
                                            select view.Document.GetElement(viewPortId) as Viewport into viewPort
                                            select view.Document.GetElement(viewPort.ViewId) as View;

                        foreach (var vpView in viewPortViews)
                        {
                            if (!collectedViewPortViews.ContainsKey(vpView.UniqueId))
                                collectedViewPortViews.Add(vpView.UniqueId, vpView);
                        }
                    }
                }
                foreach (KeyValuePair<string, View> idViewPort in collectedViewPortViews)
                {
                    if (!viewMap.ContainsKey(idViewPort.Key))
                    {
                        viewMap.Add(idViewPort.Key, idViewPort.Value);
                    }
                }
                #endregion viewsportviews
                List<ViewVisualiser> visualisers = new List<ViewVisualiser>();
                foreach (View v in viewMap.Values)
                {
                    var vis = ResultsVisualiser.Instance.GetVisualiserForView(v);
                    if (vis != null && vis.ConfigData.IsEnabled)
                    {
                        visualisers.Add(vis);
                    }
                }
                // Returns before any source discovery when no view has an enabled visualiser.
                if (!visualisers.Any()) return;

                var worker = ResultsDisplayWorkers.Instance.GetWorkerForDoc(doc);
                if (worker == null) return;

                // The case checks are skipped while ResultsProvider is reading. _errorSources then
                // keeps its previous contents, and setupGuiElements colours the dots from that.
                worker.checkAvailableSources();
                if (!ResultsProvider.Instance.IsReadingFromSource) worker.checkAvailableCases();
                worker.setupGuiElements();
                foreach (var vis in visualisers)
                {
                    worker.completeConfigData(vis.ConfigData);
                }

                if (!ResultsProvider.Instance.IsReadingFromSource)
                {
                    // Each source is updated once, even when several views select it. Sources in
                    // error are left out.
                    var usedResultSources = new List<(ResultSource, string)>();
                    foreach (var vis in visualisers)
                    {
                        var selectedResultSource = worker.getSelectedSource(vis.ConfigData);
                        if (!usedResultSources.Contains(selectedResultSource) && !worker._errorSources.Contains(selectedResultSource))
                        {
                            usedResultSources.Add(selectedResultSource);
                        }
                    }
                    foreach (var source in usedResultSources)
                    {
                        ResultsProvider.Instance.Update(doc, source.Item1, source.Item2);
                    }
                }
                // Every enabled view is repainted, including views whose source was skipped.
                foreach (var vis in visualisers)
                {
                    worker.repaint(vis);
                }
            }
            catch (Exception e)
            {
                // Exceptions are swallowed. They are shown only in debug mode.
                if (ResultsVisualiser.DEBUGMODE)
                {
                    System.Windows.MessageBox.Show(e.InnerException?.ToString() + "\n" + e.Message + "\n" + e.StackTrace, "exception while updating all opened result views");
                }
            }
        }

        /// <summary>
        /// Refreshes a single view: the View passed as data, otherwise the active view. It uses the
        /// worker's source maps and error set as the last full update left them, and does not
        /// rediscover sources or rebuild the combo items.
        /// </summary>
        public static void UpdateResultView(UIApplication app, object data)
        {
            try
            {
                Document doc = app.ActiveUIDocument?.Document;
                if (doc == null)
                    return;

                View activeView = app.ActiveUIDocument?.ActiveGraphicalView;
                if (data is View) activeView = data as View;
                if (activeView == null)
                    return;

                var vis = ResultsVisualiser.Instance.GetVisualiserForView(activeView);
                if (vis == null || !vis.ConfigData.IsEnabled) return;

                var worker = ResultsDisplayWorkers.Instance.GetWorkerForDoc(doc);
                if (worker == null)
                    return;
                if (!ResultsProvider.Instance.IsReadingFromSource)
                {
                    var selectedResultSource = worker.getSelectedSource(vis.ConfigData);
                    if (!worker._errorSources.Contains(selectedResultSource))
                    {
                        ResultsProvider.Instance.Update(doc, selectedResultSource.Item1, selectedResultSource.Item2);
                    }
                }
                worker.repaint(vis);
            }
            catch (Exception e)
            {
                if (ResultsVisualiser.DEBUGMODE)
                {
                    System.Windows.MessageBox.Show(e.InnerException?.ToString() + "\n" + e.Message + "\n" + e.StackTrace, "exception while updating one result view");
                }
            }
        }

        /// <summary>
        /// Redraws from results the provider already holds. It asks for no update.
        /// </summary>
        public static void Repaint(Document doc, View view)
        {
            if (doc == null || view == null) return;
            var worker = ResultsDisplayWorkers.Instance.GetWorkerForDoc(doc);
            if (worker == null) return;
            var vis = ResultsVisualiser.Instance.GetVisualiserForView(view);
            if (vis == null || !vis.ConfigData.IsEnabled) return;
            worker.repaint(vis);
        }

        #endregion public methods

        #region private methods
        /// <summary>
        /// Resolves the source and case from the view's config and draws them. It then saves the
        /// config into the view and regenerates the document inside one transaction. Any failure is
        /// swallowed, so a failed draw also skips the save.
        /// </summary>
        private void repaint(ViewVisualiser visualiser)
        {
            try
            {
                var selectedResultSource = this.getSelectedSource(visualiser.ConfigData);
                string selectedResultSourceName = this.getSourceName(selectedResultSource.Item1, selectedResultSource.Item2);
                var selectedCase = getSelectedCase(visualiser.ConfigData);
                visualiser.CheckViewOptimization();
                visualiser.VisualiseResults(selectedResultSource.Item1, selectedResultSource.Item2, selectedCase.Item1, selectedCase.Item2, selectedResultSourceName, selectedCase.Item3);
                using (Transaction t = new Transaction(visualiser.View.Document))
                {
                    t.Start("Result visualisation modification");
                    visualiser.SerializeConfigToView();
                    visualiser.View.Document.Regenerate();
                    t.Commit();
                }
            }
            catch (Exception e)
            {
                if (ResultsVisualiser.DEBUGMODE)
                {
                    System.Windows.MessageBox.Show(e.InnerException?.ToString() + "\n" + e.Message + "\n" + e.StackTrace, "exception in result visualisation");
                }
            }
        }

        /// <summary>
        /// Result packages are looked up only in experimental mode. Otherwise their map keeps its
        /// earlier contents, which stay empty from the constructor.
        /// </summary>
        private void checkAvailableSources()
        {
            this._namePathMapCdb = ResultsVisualiser.GetNamePathMapOfExistingCdbs(Doc);
            if (IsExperimental)
            {
                this._guidNameMapResultPackage = ResultsVisualiser.GetGuidNameMapOfExistingResultPackages(Doc);
            }
        }

        /// <summary>
        /// Rebuilds the error set from scratch. Each CDB path and package guid whose UpdateCases
        /// returns false is added.
        /// </summary>
        private void checkAvailableCases()
        {
            _errorSources = new SortedSet<(ResultSource, string)>();
            foreach (string cdbPath in this._namePathMapCdb.Values)
            {
                bool success = ResultsProvider.Instance.UpdateCases(Doc, ResultSource.Cdb, cdbPath);
                if (!success)
                {
                    _errorSources.Add((ResultSource.Cdb, cdbPath));
                }
            }
            foreach (string resPack in this._guidNameMapResultPackage.Keys)
            {
                bool success = ResultsProvider.Instance.UpdateCases(Doc, ResultSource.ResultPackage, resPack);
                if (!success)
                {
                    _errorSources.Add((ResultSource.ResultPackage, resPack));
                }
            }
        }

        /// <summary>
        /// Rebuilds all combo items and dots. idx runs on from the CDBs into the packages, so with
        /// 2 CDBs and 1 package the indices are 0, 1 and 2. This matches the index arithmetic in
        /// getSelectedSource.
        /// </summary>
        private void setupGuiElements()
        {
            _systemItems = new List<ComboBoxItem>();
            _caseItems = new Dictionary<int, Dictionary<CaseType, List<ComboBoxItem>>>();
            _systemDots = new Dictionary<string, Ellipse>();
            _caseDots = new Dictionary<(string, CaseType, int), Ellipse>();

            int idx = 0;
            foreach (var cdb in this._namePathMapCdb)
            {
                setupGuiElementsSource(cdb.Key, ResultSource.Cdb, cdb.Value, idx);
                idx++;
            }
            foreach (var resPack in this._guidNameMapResultPackage)
            {
                setupGuiElementsSource(resPack.Value, ResultSource.ResultPackage, resPack.Key, idx);
                idx++;
            }
        }

        /// <summary>
        /// Adds one system item with its dot, plus a case dictionary for the source at sourceIdx.
        /// An error source gets a red dot and no case lists. Otherwise the dot is blue when all
        /// results are in the document, gray when some are, and transparent when none are.
        /// </summary>
        private void setupGuiElementsSource(string sourceName, ResultSource resultSource, string cdbPathResPackGuid, int sourceIdx)
        {
            ComboBoxItem ritem;
            Ellipse redot;
            getComboboxItem(sourceName, out ritem, out redot);

            _systemItems.Add(ritem);
            _systemDots[cdbPathResPackGuid] = redot;

            Dictionary<CaseType, List<ComboBoxItem>> caseItems = new Dictionary<CaseType, List<ComboBoxItem>>();
            if (_errorSources.Contains((resultSource, cdbPathResPackGuid)))
            {
                redot.Fill = IsErrorBrush;
            }
            else
            {
                if (ResultsProvider.Instance.IsAllResultsAvailableInRvt(Doc, resultSource, cdbPathResPackGuid))
                {
                    redot.Fill = IsLoadedBrush;
                }
                else if (ResultsProvider.Instance.IsAnyResultsAvailableInRvt(Doc, resultSource, cdbPathResPackGuid))
                {
                    redot.Fill = IsLoadingBrush;
                }
                // A repeated key in _caseDots replaces the earlier dot, so only the last dot with
                // that key is recoloured by the loading callbacks.
                List<ComboBoxItem> loadCaseItemsCdb = new List<ComboBoxItem>();//fill with LC
                // Each load case gets an item and a dot keyed by (source, Loadcase, id). The dot
                // is blue only if that case's results are already in the document.
                foreach (var lc in ResultsProvider.Instance.GetLoadCases(Doc, resultSource, cdbPathResPackGuid))
                {
                    ComboBoxItem itemLC;
                    Ellipse dotLC;
                    getComboboxItem(getLoadCaseString(lc.Key, lc.Value.Item1, lc.Value.Item2), out itemLC, out dotLC);
                    loadCaseItemsCdb.Add(itemLC);
                    _caseDots[(cdbPathResPackGuid, CaseType.Loadcase, lc.Key)] = dotLC;
                    if (ResultsProvider.Instance.IsResultAvailableInRvt(Doc, resultSource, cdbPathResPackGuid, GlobalResultType.Loadcase, lc.Key))
                    {
                        dotLC.Fill = IsLoadedBrush;
                    }
                }
                caseItems.Add(CaseType.Loadcase, loadCaseItemsCdb);

                List<ComboBoxItem> designCaseItemsCdb = new List<ComboBoxItem>();
                // Design cases follow the same pattern as load cases, keyed by
                // CaseType.Designcase.
                foreach (var dc in ResultsProvider.Instance.GetDesignCases(Doc, resultSource, cdbPathResPackGuid))
                {
                    ComboBoxItem itemDC;
                    Ellipse dotDC;
                    getComboboxItem(getDesignCaseString(dc.Key, dc.Value), out itemDC, out dotDC);
                    designCaseItemsCdb.Add(itemDC);
                    _caseDots[(cdbPathResPackGuid, CaseType.Designcase, dc.Key)] = dotDC;
                    if (ResultsProvider.Instance.IsResultAvailableInRvt(Doc, resultSource, cdbPathResPackGuid, GlobalResultType.Designcase, dc.Key))
                    {
                        dotDC.Fill = IsLoadedBrush;
                    }
                }
                caseItems.Add(CaseType.Designcase, designCaseItemsCdb);
            }
            _caseItems.Add(sourceIdx, caseItems);

        }

        /// <summary>
        /// Builds the text that getSelectedCase parses back. For example, id 3, name "A" and type
        /// "T" give "3 : A - T", and an empty name gives "3 : T".
        /// </summary>
        private static string getLoadCaseString(int id, string name, string type)
        {
            return id.ToString() + " : " + GetLoadCaseTitle(name, type);
        }

        public static string GetLoadCaseTitle(string name, string type)
        {
            return (string.IsNullOrEmpty(name) ? string.Empty : name + " - ") + type;
        }

        private static string getDesignCaseString(int id, string name)
        {
            return id.ToString() + " : " + GetDesignCaseTitle(id, name);
        }

        /// <summary>
        /// A non-blank name is used as it is. Without a name, ids 1 and 2 get fixed titles and any
        /// other id gives an empty string, so id 5 without a name shows as "5 : ".
        /// </summary>
        public static string GetDesignCaseTitle(int id, string name)
        {
            string ret = "";
            if (!string.IsNullOrWhiteSpace(name))
            {
                ret += name;
            }
            else
            {
                if (id == 1)
                {
                    ret += "ULS Design";
                }
                else if (id == 2)
                {
                    ret += "ULS + SLS Design (Envelop)";
                }
            }
            return ret;
        }

        /// <summary>
        /// The item's content is a horizontal panel holding the 8x8 status dot and then the text.
        /// The dot is returned so callers can recolour it, and getNameFromItem reads the text back.
        /// </summary>
        private static void getComboboxItem(string name, out ComboBoxItem cbItem, out Ellipse ellipse)
        {
            ellipse = new Ellipse()
            {
                Width = 8,
                Height = 8,
                Margin = new Thickness(2, 0, 0, 0),
                Stroke = Brushes.Black,
                StrokeThickness = 1,
                Fill = IsEmptyBrush
            };
            TextBlock tbCbItem = new TextBlock()
            {
                Text = name,
                Margin = new Thickness(5, 0, 0, 0)
            };
            StackPanel spContent = new StackPanel { Orientation = Orientation.Horizontal };
            spContent.Children.Add(ellipse);
            spContent.Children.Add(tbCbItem);
            cbItem = new ComboBoxItem { Content = spContent };
        }

        /// <summary>
        /// Maps the combined system index to a source. With 2 CDBs and 1 package, index 1 gives the
        /// second CDB path and index 2 gives package guid 0. An index of -1 or out of range gives
        /// (Cdb, "").
        /// </summary>
        private (ResultSource, string) getSelectedSource(ResultsDisplayConfigContentDlgData config)
        {
            var sourceTuple = (ResultSource.Cdb, "");
            if (_namePathMapCdb != null && config.SelectedSystemIndex > -1 && config.SelectedSystemIndex < _namePathMapCdb.Count)
            {
                sourceTuple = (ResultSource.Cdb, this._namePathMapCdb.Values.ElementAt(config.SelectedSystemIndex));
            }
            int cdbCount = _namePathMapCdb != null ? _namePathMapCdb.Count : 0;
            if (_guidNameMapResultPackage != null && config.SelectedSystemIndex > -1 + cdbCount && config.SelectedSystemIndex < _guidNameMapResultPackage.Count + cdbCount)
            {
                sourceTuple = (ResultSource.ResultPackage, this._guidNameMapResultPackage.Keys.ElementAt(config.SelectedSystemIndex - cdbCount));
            }
            return sourceTuple;
        }

        /// <summary>
        /// A CDB's name is found by reverse lookup of its path, taking the first match. An unknown
        /// source gives an empty string.
        /// </summary>
        private string getSourceName(ResultSource resultSource, string cdbPathResPackGuid)
        {
            string name = "";
            if (resultSource == ResultSource.Cdb)
            {
                IEnumerable<string> cdbNames = from c in this._namePathMapCdb where c.Value == cdbPathResPackGuid select c.Key;
                if (cdbNames.Any())
                {
                    name = cdbNames.First();
                }
            }
            if (resultSource == ResultSource.ResultPackage && _guidNameMapResultPackage.ContainsKey(cdbPathResPackGuid))
            {
                name = _guidNameMapResultPackage[cdbPathResPackGuid];
            }
            return name;
        }

        /// <summary>
        /// Splits the selected item's text at ':'. The part before the first colon is parsed as the
        /// id, and the trimmed part between the first and second colon is the name. With no
        /// selected item the text is empty, TryParse fails and sets the id to 0, and the name stays
        /// empty.
        /// </summary>
        private static (CaseType, int, string) getSelectedCase(ResultsDisplayConfigContentDlgData config)
        {
            string caseString = getNameFromItem(config.GetSelectedLoadCaseItem());
            string[] caseTuple = caseString.Split(':');
            int ids = -1;
            string cdbCaseName = "";
            if (caseTuple.Length > 0)
            {
                _ = int.TryParse(caseTuple[0].Trim(), out ids);
            }
            if (caseTuple.Length > 1)
            {
                cdbCaseName = caseTuple[1].Trim();
            }
            return (config.CaseMode, ids, cdbCaseName);
        }

        /// <summary>
        /// Returns the first TextBlock's text in the item's StackPanel. Any other content gives an
        /// empty string.
        /// </summary>
        private static string getNameFromItem(ComboBoxItem item)
        {
            if (item != null)
            {
                StackPanel spContent = item.Content as StackPanel;
                if (spContent != null)
                {
                    foreach (var c in spContent.Children)
                    {
                        if (c is TextBlock)
                            return (c as TextBlock).Text;
                    }
                }
            }
            return string.Empty;
        }

        private void completeConfigData(ResultsDisplayConfigContentDlgData cfgData)
        {
            // Every visualiser's config receives the same item lists and case dictionary built by
            // setupGuiElements.
            cfgData.FillComboBoxes(_systemItems, _caseItems);
        }
        #endregion private methods

        #region from xaml callback function from ResultsDisplayConfigContentDlgWrapper

        /// <summary>
        /// Mesh loads have no case dot, so only the source dot turns gray. The key must match
        /// setupGuiElementsSource, so the result type is mapped back to Loadcase or Designcase.
        /// Null or missing dots are ignored.
        /// </summary>
        public void CallBackCaseLoadingStart(ResultSource resultSource, string cdbPathResPackGuid, GlobalResultType type, int caseId)
        {
            if (type != GlobalResultType.Mesh)
            {
                Ellipse dotLC = null;
                _caseDots?.TryGetValue((cdbPathResPackGuid, ResultsProvider.MapGlobalResultTypeToCaseType(type), caseId), out dotLC);
                if (dotLC != null)
                {
                    dotLC.Fill = IsLoadingBrush;
                }
            }
            Ellipse dotCDB = null;
            _systemDots?.TryGetValue(cdbPathResPackGuid, out dotCDB);
            if (dotCDB != null)
            {
                dotCDB.Fill = IsLoadingBrush;
            }
        }

        /// <summary>
        /// The case dot turns blue right away. The source dot turns blue only once all of the
        /// source's results are in the document, so it stays gray between partial loads.
        /// </summary>
        public void CallBackCaseLoadingEnd(ResultSource resultSource, string cdbPathResPackGuid, GlobalResultType type, int caseId)
        {
            if (type != GlobalResultType.Mesh)
            {
                Ellipse dotLC = null;
                _caseDots?.TryGetValue((cdbPathResPackGuid, ResultsProvider.MapGlobalResultTypeToCaseType(type), caseId), out dotLC);
                if (dotLC != null)
                {
                    dotLC.Fill = IsLoadedBrush;
                }
            }
            if (ResultsProvider.Instance.IsAllResultsAvailableInRvt(Doc, resultSource, cdbPathResPackGuid))
            {
                Ellipse dotCDB = null;
                _systemDots?.TryGetValue(cdbPathResPackGuid, out dotCDB);
                if (dotCDB != null)
                {
                    dotCDB.Fill = IsLoadedBrush;
                }
            }

        }

        #endregion from xaml callback function
    }
}
