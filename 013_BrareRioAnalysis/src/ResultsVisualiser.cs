/*
 * Keeps the result visualisation state of Revit views and runs the commands that switch result
 * display on or off, or create a separate result view. ResultsVisualiser is a lazily created
 * singleton. It caches one ViewVisualiser per (document hash code, view UniqueId) key, built on
 * demand from configuration stored in the view or from a fresh configuration.
 * ShowAnalysisResultsActiveView toggles display in the given view. ShowAnalysisResultsNewView
 * duplicates the view inside one transaction group, resets its system parameters, attaches a new
 * visualiser and makes the copy active. Both raise OnTriggerResultVisualisation afterwards, and
 * the two structs are update counters compared by value with -1 meaning unset.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ResultsBuilder;
using Autodesk.Revit.DB.ResultsBuilder.Storage;
using Parameter = BrareRio.SharedParameter.Parameter;
using BrareRio.WPF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static BrareRio.DBUtils.Parameters;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Groups one system update number with three int-to-int maps of update numbers; two stamps are
    /// equal when the system numbers match and each pair of maps has the same contents, not merely
    /// the same references.
    /// </summary>
    public struct TimeStampCdb
    {
        public int TimeStampSystem { get; }

        public Dictionary<int, int> TimeStampBeamReinforcement { get; }

        public Dictionary<int, int> TimeStampDesignReinforcement { get; }

        public Dictionary<int, int> TimeStampAreaReinforcement { get; }

        /// <summary>
        /// Each read of Unset builds three new empty maps, yet two Unset values still compare equal
        /// under == because the maps are compared by content.
        /// </summary>
        public static TimeStampCdb Unset => new TimeStampCdb(-1, new Dictionary<int, int>(), new Dictionary<int, int>(), new Dictionary<int, int>());

        public TimeStampCdb(int updateNumberSystem,
                     Dictionary<int, int> updateNumberBeamReinforcement,
                     Dictionary<int, int> updateNumberDesignReinforcement,
                     Dictionary<int, int> updateNumberAreaReinforcement)
        {
            TimeStampSystem = updateNumberSystem;
            TimeStampBeamReinforcement = updateNumberBeamReinforcement;
            TimeStampDesignReinforcement = updateNumberDesignReinforcement;
            TimeStampAreaReinforcement = updateNumberAreaReinforcement;
        }

        /// <summary>
        /// All six maps must be non-null, because IsDictEqual reads Count at once; stamps built by
        /// the constructor with non-null maps or by Unset meet this.
        /// </summary>
        public static bool operator ==(TimeStampCdb ts1, TimeStampCdb ts2)
        {
            bool eqTS = ts1.TimeStampSystem == ts2.TimeStampSystem;
            bool eqTSBR = IsDictEqual(ts1.TimeStampBeamReinforcement, ts2.TimeStampBeamReinforcement);
            bool eqTSDR = IsDictEqual(ts1.TimeStampDesignReinforcement, ts2.TimeStampDesignReinforcement);
            bool eqTSAR = IsDictEqual(ts1.TimeStampAreaReinforcement, ts2.TimeStampAreaReinforcement);

            return eqTS && eqTSBR && eqTSDR && eqTSAR;
        }

        public static bool operator !=(TimeStampCdb ts1, TimeStampCdb ts2)
        {
            return !(ts1 == ts2);
        }

        public override bool Equals(object obj)
        {
            return obj is TimeStampCdb && this == (TimeStampCdb)obj;
        }

        /// <summary>
        /// Mixes the four fields with the 17/31 multiply-add scheme inside unchecked, so that
        /// integer overflow wraps instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + TimeStampSystem;
                hash = hash * 31 + TimeStampBeamReinforcement.GetHashCode();
                hash = hash * 31 + TimeStampDesignReinforcement.GetHashCode();
                hash = hash * 31 + TimeStampAreaReinforcement.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Equal counts plus an empty set difference of key/value pairs means every pair of d1 is
        /// in d2 with the same value, and since keys are unique the maps are identical. Example:
        /// {1:5, 2:7} against {2:7, 1:5} gives counts 2 and 2 and no leftover pair, so true; {1:5}
        /// against {1:6} leaves the pair (1,5), so false.
        /// </summary>
        public static bool IsDictEqual(Dictionary<int, int> d1, Dictionary<int, int> d2)
        {
            return d1.Count == d2.Count && !d1.Except(d2).Any();
        }
    }

    /// <summary>
    /// Pair of update numbers for load cases and design cases, compared field by field; Unset sets
    /// both to -1.
    /// </summary>
    public struct TimeStampCases
    {
        public int TimeStampLoadcases { get; }

        public int TimeStampDesigncases { get; }

        public static TimeStampCases Unset => new TimeStampCases(-1, -1);

        public TimeStampCases(int updateNumberLoadcases, int updateNumberDesigncases)
        {
            TimeStampLoadcases = updateNumberLoadcases;
            TimeStampDesigncases = updateNumberDesigncases;
        }

        public static bool operator ==(TimeStampCases ts1, TimeStampCases ts2)
        {
            return ts1.TimeStampLoadcases == ts2.TimeStampLoadcases && ts1.TimeStampDesigncases == ts2.TimeStampDesigncases;
        }

        public static bool operator !=(TimeStampCases ts1, TimeStampCases ts2)
        {
            return !(ts1 == ts2);
        }

        public override bool Equals(object obj)
        {
            return obj is TimeStampCases && this == (TimeStampCases)obj;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + TimeStampLoadcases;
                hash = hash * 31 + TimeStampDesigncases;
                return hash;
            }
        }
    }

    /// <summary>
    /// Process-wide registry of per-view visualisers plus static entry points for the result
    /// visualisation commands; all static methods reach the cache through Instance.
    /// </summary>
    public class ResultsVisualiser
    {
        /// <summary>
        /// in activeview can be created another view which stores the
        /// result visualisation configuration of that view. the key is
        /// the hascode of the revit document and the id of the result
        /// visualisation View as string.
        /// </summary>
        private Dictionary<(int, string), ViewVisualiser> _visualisers;

        /// <summary>
        /// Raised through raiseTriggerResVisEvent with the affected view, after the active view is
        /// toggled or a new result view has been created.
        /// </summary>
        public event EventHandler<TriggerResultVisualisationEventArgs> OnTriggerResultVisualisation;

        public static readonly bool DEBUGMODE = false;

        private static ResultsVisualiser _instance;

        /// <summary>
        /// The instance is created on first access and kept for the rest of the process, so the
        /// cache outlives individual documents unless Cleanup is called.
        /// </summary>
        public static ResultsVisualiser Instance
        {
            get
            {
                return _instance ?? (_instance = new ResultsVisualiser());
            }
        }

        private ResultsVisualiser()
        {
            _visualisers = new Dictionary<(int, string), ViewVisualiser>();
        }

        /// <summary>
        /// Returns the cached visualiser when the key is present and its View is still a valid
        /// object. Otherwise it reads the configuration serialized in the view element; when none
        /// is stored, it drops any stale entry and returns null, so callers must handle null. When
        /// a stale visualiser exists, it is reinitialised in place, so its dictionary entry is
        /// kept.
        /// </summary>
        public ViewVisualiser GetVisualiserForView(View view)
        {
            ViewVisualiser viewVisualiser = null;

            // When TryGetValue fails, viewVisualiser is null and the short-circuit skips the
            // IsValidObject check, so there is no null dereference.
            if (!_visualisers.TryGetValue((view.Document.GetHashCode(), view.UniqueId), out viewVisualiser) || !viewVisualiser.View.IsValidObject)
            {
                ResultsDisplayConfigContentDlgData config = ResultsDisplayConfigContentDlgData.DeserializeFromElement(view);
                if (config == null)
                {
                    _visualisers.Remove((view.Document.GetHashCode(), view.UniqueId));
                    return null;
                }

                viewVisualiser = AddReinitViewVisualiser(view, config, viewVisualiser);
            }
            return viewVisualiser;
        }

        /// <summary>
        /// Passing a visualiser reinitialises it with the view and config. Passing null creates and
        /// registers a new one, and Dictionary.Add throws ArgumentException if that view key is
        /// already cached; the callers here pass null only after GetVisualiserForView has removed
        /// the key or for a freshly duplicated view.
        /// </summary>
        public ViewVisualiser AddReinitViewVisualiser(View view, ResultsDisplayConfigContentDlgData config, ViewVisualiser viewVisualiser = null)
        {
            if (viewVisualiser != null)
            {
                viewVisualiser.InitVisualiser(view, config);
            }
            else
            {
                viewVisualiser = new ViewVisualiser(view, config);
                _visualisers.Add((view.Document.GetHashCode(), view.UniqueId), viewVisualiser);
            }
            return viewVisualiser;
        }

        /// <summary>
        /// Removes every cache entry whose first key part equals this document's hash code; a null
        /// document is ignored.
        /// </summary>
        public void Cleanup(Document doc)
        {
            if (doc == null)
                return;

            // clean everything left over from a specific document
            List<(int, string)> toRemove = new List<(int, string)>();
            // Keys are collected first because removing entries while enumerating Keys would throw
            // InvalidOperationException.
            foreach (var key in _visualisers.Keys)
            {
                if (key.Item1 == doc.GetHashCode())
                    toRemove.Add(key);
            }

            foreach (var key in toRemove)
                _visualisers.Remove(key);
        }

        /// <summary>
        /// Does nothing when there are no subscribers; otherwise passes the view in new event args
        /// with this instance as sender.
        /// </summary>
        private void raiseTriggerResVisEvent(View view)
        {
            if (OnTriggerResultVisualisation == null)
                return;

            TriggerResultVisualisationEventArgs e = new TriggerResultVisualisationEventArgs(view);
            OnTriggerResultVisualisation(this, e);
        }

        /// <summary>
        /// This method sets the visibility of the results in the active view. If there is no result 
        /// visualisation configuration the configuration will be deserialized from the active View,
        /// maybe it already exists. If there no result visualisation is stored in the View, a new result
        /// visualisation configuration will create for the active view.
        /// </summary>
        /// <param name="view">The Revit view</param>
        /// <returns>true if result visualisation active otherwise false</returns>
        public static bool ShowAnalysisResultsActiveView(View view)
        {
            // A null result means neither a cache entry nor a stored configuration exists, so a
            // default configuration is built and registered.
            ViewVisualiser visualiser = Instance.GetVisualiserForView(view);
            if (visualiser == null)
            {
                ResultsDisplayConfigContentDlgData config = new ResultsDisplayConfigContentDlgData();

                string viewSystemName;
                readParameter(view, Parameter.BrareRio_SubsystemName, out viewSystemName);
                if (!string.IsNullOrWhiteSpace(viewSystemName))
                {
                    // SelectedSystemIndex is a position in the key list of
                    // GetNamePathMapOfExistingCdbs; if the view's subsystem name is not among the
                    // keys, the config keeps its default index.
                    var system = GetNamePathMapOfExistingCdbs(view.Document).Keys.ToList();
                    int idx = system.FindIndex((e) => e == viewSystemName);

                    if (idx != -1)
                        config.SelectedSystemIndex = idx;
                }

                visualiser = Instance.AddReinitViewVisualiser(view, config);
            }

            // Enabling only sets the flag. Disabling clears the displayed content first and then
            // persists the disabled configuration to the view, which needs a transaction because
            // it changes the document.
            if (visualiser.ConfigData.IsEnabled == false)
            {
                visualiser.ConfigData.IsEnabled = true;
            }
            else
            {
                visualiser.ClearContent();

                visualiser.ConfigData.IsEnabled = false;

                using (Transaction transact = new Transaction(view.Document))
                {
                    transact.Start("Result visualisation modification");

                    visualiser.SerializeConfigToView();

                    // Regeneration runs inside the transaction, before commit, so the document
                    // reflects the cleared results when the change is recorded.
                    view.Document.Regenerate();

                    transact.Commit();
                }
            }

            Instance.raiseTriggerResVisEvent(view);

            // Returns the state after the toggle: true right after enabling, false after
            // disabling.
            return visualiser.ConfigData.IsEnabled;
        }

        /// <summary>
        /// Fills and shows the creation dialog, then on confirmation duplicates the view and
        /// configures a visualiser for the copy. All document changes sit in one TransactionGroup
        /// that is assimilated on success and rolled back on any failure. Returns false when the
        /// dialog is cancelled or any step fails, including an exception while configuring the
        /// visualiser.
        /// </summary>
        public static bool ShowAnalysisResultsNewView(View view)
        {
            ResultsCreateVisualisationViewDlgData dlgData = new ResultsCreateVisualisationViewDlgData();
            // Suggested name is the source view name, a localized result word and a trailing
            // space; surrounding blanks are trimmed when the name is applied later.
            dlgData.ViewName = view.Name + " " + Analysis.Texts.TextResources.Instance.GetString("STR_RESULT") + " ";

            // Only names of non-template 3D views are collected as reserved names.
            var e = from v3 in new FilteredElementCollector(view.Document).OfClass(typeof(View3D)).Cast<View3D>()
                    where v3.IsTemplate == false
                    select v3.Name;
            var reservedViewNames = e.ToList();

            dlgData.ReservedViewNames = reservedViewNames.ToArray();

            Dictionary<string, string> nameCdbPathMap = GetNamePathMapOfExistingCdbs(view.Document);
            dlgData.Systems = nameCdbPathMap.Keys.ToList();
            string viewSystemName;
            readParameter(view, Parameter.BrareRio_SubsystemName, out viewSystemName);
            if (!string.IsNullOrWhiteSpace(viewSystemName))
            {
                int i = 0;
                // First exact match wins; if no system matches, the index is left unchanged for
                // the fallback below.
                foreach (var system in dlgData.Systems)
                {
                    if (system.Equals(viewSystemName))
                    {
                        dlgData.SelectedSystemIndex = i;
                        break;
                    }
                    i++;
                }
            }
            // Falls back to the first system when no index was chosen and at least one system
            // exists.
            if (dlgData.SelectedSystemIndex == -1 && dlgData.Systems.Count > 0)
                dlgData.SelectedSystemIndex = 0;

            var tempMan = new DocumentResultsDisplayConfigTemplateManager();
            tempMan.Initialize(view.Document);
            var templs = tempMan.GetTemplates();
            // Built-in templates are shown by the localized text under the key "STR_" plus the
            // template name, and other templates by their raw name. The list order matches
            // GetTemplates, which the index lookup after the dialog relies on.
            var templsName = templs.Select(t => t.IsBuiltInTemplate ? Analysis.Texts.TextResources.Instance.GetString($"STR_{t.Name}") : t.Name).ToList();
            ViewVisualiser visu = Instance.GetVisualiserForView(view);
            // The adopt-from-current entry is appended last, and only when the source view has an
            // enabled visualiser, so it never shifts the indices of real templates.
            if (visu != null && visu.ConfigData.IsEnabled)
            {
                templsName.Add(Analysis.Texts.TextResources.Instance.GetString("TXT_ADOPT_FROM_CURRENT"));
            }

            dlgData.VisualisationTemplates = templsName;

            if (dlgData.VisualisationTemplates.Count > 0)
                dlgData.SelectedVisualisationTemplateIndex = 0;

            // Their return values are discarded; both are called before the view-template
            // collector below runs.
            RevitElementCreationHelper.GetResultViewTemplate2D(view.Document);
            RevitElementCreationHelper.GetResultViewTemplate3D(view.Document);

            // template name(s)

            var vTemplates = from v in new FilteredElementCollector(view.Document).OfClass(typeof(View)).OfType<View>()
                             where v.IsTemplate == true
                             select v;

            // Names are sorted and then the localized no-template entry is put at index 0, so
            // index 0 selects no template. vTemplates stays a deferred query and is run again with
            // a new collector when the selected template is looked up.
            var viewTemplatesName = vTemplates.Select(v => v.Name).ToList();
            viewTemplatesName.Sort();
            viewTemplatesName.Insert(0, Analysis.Texts.TextResources.Instance.GetString("TXT_NO_TEMPLATE"));

            dlgData.ViewTemplates = viewTemplatesName;

            if (dlgData.ViewTemplates.Count > 0)
                dlgData.SelectedViewTemplateIndex = 0;

            ResultsCreateVisualisationViewDlg dlg = new ResultsCreateVisualisationViewDlg(dlgData);
            WindowPlacingManager.Instance.Manage(dlg, 10, 10);
            var dlgRes = dlg.ShowDialog();
            // ShowDialog returns a nullable bool; both null and false count as cancellation, with
            // nothing changed.
            if (dlgRes == null || dlgRes == false)
                return false;

            View newView = null;
            Document doc = view.Document;

            // success starts as whether Revit allows a plain duplicate, and each later step only
            // runs while it stays true.
            bool success = view.CanViewBeDuplicated(ViewDuplicateOption.Duplicate);

            using (TransactionGroup transGroup = new TransactionGroup(doc))
            {
                // The group is only started when duplication is allowed; the assignment inside the
                // condition records whether Start succeeded.
                if (success && (success = (TransactionStatus.Started == transGroup.Start("Creating new Result Visualisation View"))))
                {
                    using (Transaction trans = new Transaction(doc, "Creating new Result Visualisation View"))
                    {
                        success = (TransactionStatus.Started == trans.Start());
                        if (success)
                        {
                            ElementId id = ElementId.InvalidElementId;
                            // Duplicate returns the id of the new view, which is then resolved to
                            // a View; a failed cast leaves newView null and success false.
                            id = view.Duplicate(ViewDuplicateOption.Duplicate);

                            newView = view.Document.GetElement(id) as View;
                            success = (newView != null);

                            // Commit is attempted only when the new view was found; otherwise the
                            // transaction is rolled back, and so is a commit that does not end as
                            // Committed.
                            if (!success || trans.Commit() != TransactionStatus.Committed)
                            {
                                trans.RollBack();
                            }
                        }
                    }

                    if (success)
                    {
                        using (Transaction trans = new Transaction(doc, "Changing new Result Visualisation View Parameters"))
                        {
                            success = (TransactionStatus.Started == trans.Start());

                            // The copy inherits the source view's parameters, so the subsystem
                            // link, the system update number and the subsystem path are reset
                            // below; the path is only set when the document has that parameter.
                            if (success)
                            {
                                // deactivate all temporary View modes of this new View
                                newView.TemporaryViewModes.DeactivateAllModes();

                                // remove the reference for system
                                setParameter(newView, Parameter.BrareRio_SubsystemName, string.Empty);

                                // set no timestamp!!!
                                setParameter(newView, Parameter.ViewTimeStampUpdateNumberSystem, 0);

                                // remove the reference for the sub system directory
                                if (hasParameter(view.Document, Parameter.BrareRio_SubsystemPath))
                                    setParameter(newView, Parameter.BrareRio_SubsystemPath, string.Empty);

                                // A blank name leaves the name Revit gave the duplicate.
                                string selectedViewName = dlgData.ViewName.Trim();
                                if (!string.IsNullOrWhiteSpace(selectedViewName))
                                    newView.Name = selectedViewName;

                                View selectedFilter = null;

                                // The no-template entry normally matches no view template name,
                                // which leaves selectedFilter null.
                                string selectedViewTmpltName = dlgData.SelectedViewTemplateName;
                                var _filter = from v in vTemplates
                                              where v.Name.Equals(selectedViewTmpltName)
                                              select view.Document.GetElement(v.Id) as View;

                                if (_filter.Any())
                                    selectedFilter = _filter.First();

                                if (selectedFilter != null)
                                {
                                    // A non-zero setting option links the template to the view.
                                    // Option 0 removes any link and applies the template's
                                    // parameters once, so later changes to the template do not
                                    // reach the view.
                                    if (dlgData.SelectedViewTemplateSettingOptionIndex != 0)
                                    {
                                        newView.ViewTemplateId = selectedFilter.Id;
                                    }
                                    else
                                    {
                                        newView.ViewTemplateId = ElementId.InvalidElementId;
                                        newView.ApplyViewTemplateParameters(selectedFilter);
                                    }
                                }
                                else
                                {
                                    // With no template chosen, option 0 clears any template the
                                    // duplicate inherited, and other options keep it.
                                    if (dlgData.SelectedViewTemplateSettingOptionIndex == 0)
                                    {
                                        newView.ViewTemplateId = ElementId.InvalidElementId;
                                    }
                                }

                                success = (trans.Commit() == TransactionStatus.Committed);
                                if (!success)
                                {
                                    trans.RollBack();
                                }
                            }
                        }
                    }

                    if (success)
                    {
                        try
                        {
                            // The config is changed after it is handed to AddReinitViewVisualiser;
                            // OptimizeView is set to false before the template data is applied.
                            ResultsDisplayConfigContentDlgData config = new ResultsDisplayConfigContentDlgData();

                            ViewVisualiser newVisualiser = Instance.AddReinitViewVisualiser(newView, config);
                            config.OptimizeView = false;

                            // A source view that is itself a result view with a parent passes that
                            // parent on; otherwise the source view becomes the parent.
                            View pV = visu?.ParentView != null ? visu.ParentView : view;

                            if (pV != null)
                                newVisualiser.ParentView = pV;

                            // The adopt entry is recognised by comparing the selected name with
                            // the same localized string; its data is copied only when a current
                            // visualiser exists.
                            if (dlgData.SelectedVisualisationTemplateName.Equals(Analysis.Texts.TextResources.Instance.GetString("TXT_ADOPT_FROM_CURRENT")))
                            {
                                // --> copy as much as possible
                                if (visu != null)
                                {
                                    config.SetData(visu.ConfigData);

                                    config.SelectedDisplayConfigTemplate = visu.ConfigData.SelectedDisplayConfigTemplate;
                                }
                            }
                            else
                            {
                                // The index is reused against a fresh GetTemplates name list, in
                                // the order used to fill the dialog. An index out of range makes
                                // ElementAt throw, which the catch below turns into a rollback.
                                if (dlgData.SelectedVisualisationTemplateIndex > -1)
                                {
                                    var names = tempMan.GetTemplates().Select(t => t.Name).ToList();
                                    var template = tempMan.GetTemplate(names.ElementAt(dlgData.SelectedVisualisationTemplateIndex));
                                    if (template != null)
                                    {
                                        config.SetData(template.Data);
                                        config.SelectedDisplayConfigTemplate = template.Name;
                                    }
                                }
                            }

                            // The new view always starts with display enabled and with the system
                            // chosen in the dialog.
                            config.IsEnabled = true;

                            config.SelectedSystemIndex = dlgData.SelectedSystemIndex;

                            // The optimise question appears only when the applied data has not
                            // already requested optimisation and checkViewSettings rejects the new
                            // view's settings.
                            if (!config.OptimizeView && !checkViewSettings(newView))
                            {
                                if (showOptimizeViewDlg())
                                    config.OptimizeView = true;
                            }
                        }
                        catch (Exception)
                        {
                            success = false;
                        }
                    }

                    if (success)
                    {
                        // Assimilate merges the transactions of the group into one undoable
                        // operation.
                        transGroup.Assimilate();
                    }
                    else
                    {
                        transGroup.RollBack();
                    }
                }
            }
            if (success)
            {
                // The active view is switched only after the transaction group is closed, and the
                // event is then raised for the new view.
                BrareRio.Application.Instance.RevitUIDocument.ActiveView = newView;
                Instance.raiseTriggerResVisEvent(newView);
            }

            return success;
        }

        /// <summary>
        /// A dialog closed without a result counts as declining.
        /// </summary>
        private static bool showOptimizeViewDlg()
        {
            QuestionBox dlgQuestionAdd = new QuestionBox(Analysis.Texts.TextResources.Instance.GetString("DLG_OPTIMIZEVIEW_TITLE"),
                Analysis.Texts.TextResources.Instance.GetString("DLG_OPTIMIZEVIEW_QUESTION"),
                false);
            WindowPlacingManager.Instance.Manage(dlgQuestionAdd);
            var dlgRes = dlgQuestionAdd.ShowDialog();
            return dlgRes ?? false;
        }

        /// <summary>
        /// Returns false when analytical model categories are hidden, when the display style is
        /// Realistic or Wireframe, or when the view is a structural plan; returns true otherwise.
        /// </summary>
        private static bool checkViewSettings(View view)
        {
            if (view.AreAnalyticalModelCategoriesHidden == true)
                return false;

            if ((view.DisplayStyle == Autodesk.Revit.DB.DisplayStyle.Realistic) ||
                (view.DisplayStyle == Autodesk.Revit.DB.DisplayStyle.Wireframe))
                return false;

            if ((view is ViewPlan) &&
                (view.Discipline == ViewDiscipline.Structural))
                return false;

            return true;
        }

        /// <summary>
        /// Returns an empty map when no main system path is known. Otherwise the main system comes
        /// first under a localized name, and its file is not checked for existence. Each
        /// non-template 3D view with a subsystem name adds the path built from the main file's
        /// folder, the view's subsystem path or else the main file name plus "_subsystems", and the
        /// name with ".cdb". Example: main file dir\model.cdb, subsystem S1 and no path parameter
        /// give dir\model_subsystems\S1.cdb.
        /// </summary>
        public static Dictionary<string, string> GetNamePathMapOfExistingCdbs(Document doc)
        {
            Dictionary<string, string> nameCdbPathMap = new Dictionary<string, string>();  // list of cdb files which should exist

            string mainSystemFilePath = BrareRio.Application.Instance.MainSystemPathNamePreview(doc);
            if (string.IsNullOrWhiteSpace(mainSystemFilePath))
                return nameCdbPathMap;

            nameCdbPathMap.Add(Analysis.Texts.TextResources.Instance.GetString("STR_MAIN_SYSTEM"), mainSystemFilePath);

            string subSystemSubfilePath = Path.GetFileNameWithoutExtension(mainSystemFilePath) + "_subsystems";
            string mainSystemFileBasePath = Path.GetDirectoryName(mainSystemFilePath);

            List<View3D> Views = (from v3 in new FilteredElementCollector(doc).OfClass(typeof(View3D)).OfType<View3D>()
                                  where v3.IsTemplate == false
                                  select v3).ToList();

            foreach (var view in Views)
            {
                string viewSystemName;

                readParameter(view, Parameter.BrareRio_SubsystemName, out viewSystemName);
                if (!string.IsNullOrWhiteSpace(viewSystemName))
                {
                    bool dirSuccess = readParameter(view, Parameter.BrareRio_SubsystemPath, out string subPath);
                    if (!dirSuccess || string.IsNullOrWhiteSpace(subPath))
                        subPath = subSystemSubfilePath;
                    // When the stored subsystem path is absolute, Path.Combine ignores the main
                    // folder and uses that path as it stands.
                    subPath = Path.Combine(mainSystemFileBasePath, Path.Combine(subPath, viewSystemName + ".cdb"));

                    // A subsystem is listed only if its file exists; the first view carrying a
                    // name wins, and later views with the same name are ignored.
                    if (File.Exists(subPath) && !nameCdbPathMap.ContainsKey(viewSystemName))
                        nameCdbPathMap.Add(viewSystemName, subPath);
                }
            }

            return nameCdbPathMap;
        }

        /// <summary>
        /// Maps each results package name to a label made of its model name and its creation time
        /// in UTC, formatted with the current culture's short date and long time; when two packages
        /// share a name, only the first is kept.
        /// </summary>
        public static Dictionary<string, string> GetGuidNameMapOfExistingResultPackages(Document doc)
        {
            Dictionary<string, string> guidNameMap = new Dictionary<string, string>();

            ResultsAccess resultAccess = ResultsAccess.CreateResultsAccess(doc);
            foreach (var package in resultAccess.ResultsPackages)
            {
                if (!guidNameMap.ContainsKey(package.Name))
                    guidNameMap.Add(package.Name, package.ModelName + " : " + package.CreationTime.UtcDateTime.ToShortDateString()
                        + " - " + package.CreationTime.UtcDateTime.ToLongTimeString());
            }
            return guidNameMap;
        }
    }
}
