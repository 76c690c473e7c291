/*
 * Sets up the analysis and design add-in when its assembly loads inside Revit, then keeps the
 * add-in's per-document state in step with Revit's document, view and application events.
 * subOnAssemblyLoaded writes registry defaults, fixes the UI culture and help path, and wires the
 * logging services. It then subscribes every handler below and builds the panes and the ribbon.
 * The handlers share AnalysisDesignManager.Instance, whose CurrentDocumentHashCode marks the open
 * document the add-in treats as current. Opening, switching and closing move that marker, while
 * the save and synchronize handlers check it before writing manager data into the document. Design
 * data is restored from the document on open and after synchronizing, and stored into it before
 * saving or synchronizing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;

namespace BrareRio
{
    using Texts = BrareRio.Analysis.Texts.Properties.Resources;

    namespace Analysis.Structural_Export_dll
    {
        /// <summary>
        /// Derives from AssemblyInitializerBase and overrides subOnAssemblyLoaded, which receives
        /// Revit's UIControlledApplication and attaches every handler in this class.
        /// </summary>
        public class AssemblyInitializer : AssemblyInitializerBase
        {
            public AssemblyInitializer()
                :
                base()
            {
            }

            

            /// <summary>
            /// Order matters here: the registry defaults exist before they are read back, and the
            /// culture is fixed before any localized string (HELP_LANGUAGE, the debug log line) is
            /// fetched.
            /// </summary>
            protected override void subOnAssemblyLoaded(UIControlledApplication application)
            {
                // Default help root, used only when the registry holds no HelpRootPath yet.
                string helpPath = "http://www.docs.example/documentation/2021/";

                // Each default is written only when its key is missing, so values already stored
                // in the registry are kept across loads.
                if (!Registry.existsBrarerioConfigurationKey(ResourceProvider.RevitAddin.analysis_design, "Language")) { Registry.writeBrarerioLanguage(ResourceProvider.RevitAddin.analysis_design, -1); }
                if (!Registry.existsBrarerioConfigurationKey(ResourceProvider.RevitAddin.analysis_design, "HelpRootPath")) { Registry.writeBrarerioConfigurationKey(ResourceProvider.RevitAddin.analysis_design, "HelpRootPath", helpPath); }

                // Stores the synchronization context of the thread running this startup for the
                // WPF layer.
                WPF.Threading.CurrentSynchronizationContext = SynchronizationContext.Current;
                // The culture configured for the add-in wins; when getOverrideCulture returns
                // null, the thread's current UI culture is used, and the next lines hand this one
                // culture to every resource set so all texts share one language.
                WPF.OverrideCulture.Instance = ResourceProvider.getOverrideCulture(ResourceProvider.RevitAddin.analysis_design) ?? System.Threading.Thread.CurrentThread.CurrentUICulture;
                WPF.Properties.Resources.Culture = WPF.OverrideCulture.Instance;
                // Routes WPF-layer asserts, standard messages and error reports into the add-in's
                // own debug and log facilities.
                WPF.PublicResources.Instance.AssertService = Debug.rvt_assert;
                WPF.PublicResources.Instance.StandardMessageService = Application.Instance.logMessage;
                WPF.PublicResources.Instance.ErrorReportService = Application.Instance.logError;
                UI.LocalResources.Instance.UICulture = WPF.OverrideCulture.Instance;
                Analysis.Texts.Properties.Resources.Culture = WPF.OverrideCulture.Instance;
                Application.Instance.logDebug(string.Format("BrareRio UI Culture Language = {0}", WPF.OverrideCulture.Instance.IetfLanguageTag.ToString()));
                // SPSLanguage comes from the interop service, separately from the UI culture
                // chosen above.
                Application.Instance.SPSLanguage = Revit.BrarerioInteropService.getGeneralLanguage();
                UI.LocalResources.Instance.HelpPageViewer = HelpViewingUtil.ShowFEAX;
                // Read back from the registry instead of using helpPath directly, so a stored
                // value overrides the default; e.g. root "R/" with HELP_LANGUAGE "en" gives
                // "R/en/analysis_and_design/".
                string helpRootPath = BrareRio.Registry.readBrarerioConfigurationKey(BrareRio.ResourceProvider.RevitAddin.analysis_design, "HelpRootPath");
                string helpLanguage = UI.LocalResources.Instance.GetString("HELP_LANGUAGE");
                string helpRootPathAndLanguage = helpRootPath + helpLanguage + "/analysis_and_design/";
                
                Application.Instance.HelpRootPath.Add(BrareRio.ResourceProvider.RevitAddin.analysis_design, helpRootPathAndLanguage);

                // Any stored DataMgtImportPath is removed on every load, so no import path carries
                // over from an earlier session.
                if (Registry.existsBrarerioConfigurationKey(ResourceProvider.RevitAddin.analysis_design, "DataMgtImportPath")) Registry.deleteBrarerioConfigurationKey(ResourceProvider.RevitAddin.analysis_design, "DataMgtImportPath");

                // Each Revit event below feeds one private handler; both result-visualisation
                // sources share OnTriggerResultVisualisation.
                Application.Instance.DocumentClosing += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(OnDocumentClosing);
                Application.Instance.DocumentSaving += new EventHandler<Autodesk.Revit.DB.Events.DocumentSavingEventArgs>(OnDocumentSaving);
                Application.Instance.DocumentSavingAs += new EventHandler<Autodesk.Revit.DB.Events.DocumentSavingAsEventArgs>(OnDocumentSavingAs);
                Application.Instance.DocumentCreating += new EventHandler<Autodesk.Revit.DB.Events.DocumentCreatingEventArgs>(OnDocumentCreating);
                Application.Instance.DocumentOpened += new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(OnDocumentOpened);
                Application.Instance.DocumentChanged += new EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(OnDocumentChanged);
                Application.Instance.DocumentSynchronizingWithCentral += new EventHandler<Autodesk.Revit.DB.Events.DocumentSynchronizingWithCentralEventArgs>(OnDocumentSynchronizingWithCentral);
                Application.Instance.DocumentSynchronizedWithCentral += new EventHandler<Autodesk.Revit.DB.Events.DocumentSynchronizedWithCentralEventArgs>(OnDocumentSynchronizedWithCentral);
                Application.Instance.DocumentSwitched += new Application.DocumentSwitchedHandler(OnDocumentSwitched);
                Application.Instance.ViewActivated += new EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>(OnViewActivated);
                Application.Instance.ApplicationClosing += new EventHandler<Autodesk.Revit.UI.Events.ApplicationClosingEventArgs>(OnApplicationClosing);
                ResultsVisualiser.Instance.OnTriggerResultVisualisation += new EventHandler<TriggerResultVisualisationEventArgs>(OnTriggerResultVisualisation);
                ResultsImporter.OnTriggerResultImport += new EventHandler<TriggerResultVisualisationEventArgs>(OnTriggerResultVisualisation);

                // Metrics started here are stopped in OnApplicationClosing.
                DllInitializer.InitMetrics("revit_rxa");

                Revit.Supplements.FailureHandler.CreateAndRegisterFailureDefinitions();

                // The property palette and design browser panes and the ribbon are created from
                // the UIControlledApplication given at load time.
                PropertyPalettePage.InitializeStructuralPalettePane(application);
                AnalysisDesignBrowser.InitializeDesignBrowserPane(application);
                RevitRibbonHelper.createRibbon(application);

                // Environment.GetEnvironmentVariable returns null when the variable is not set, so
                // melvoza_aqs is null then.
                AQS.melvoza_aqs = Environment.GetEnvironmentVariable("ELBENOR_RVT_AQS");
            }

            /// <summary>
            /// Clears the design manager only when a project is being created; other document
            /// types, such as families, leave it untouched.
            /// </summary>
            private void OnDocumentCreating(object sender, Autodesk.Revit.DB.Events.DocumentCreatingEventArgs e)
            {
                if (e == null) return;

                if (e.DocumentType == DocumentType.Project) AnalysisDesignManager.Instance.Clear();
            }

            /// <summary>
            /// Only project documents are handled: the opened document becomes current, its stored
            /// design data is restored and the browser is rebuilt.
            /// </summary>
            private void OnDocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs e)
            {
                if (e == null) return;

                var doc = e.Document;
                if (doc == null) return;

                if (Application.Instance.IsProjectDocument(doc))
                {
                    // false is passed here, whereas the post-synchronize handler passes true.
                    CDBaseIntegration.CheckAndUpdateActiveSdb(doc, false);
                    AnalysisDesignManager.Instance.CurrentDocumentHashCode = doc.GetHashCode();

                    AnalysisDesignWorkflow.RestoreAnalysisDesignManagerData(doc);
                    // Removing before adding keeps exactly one HandleDesignChangedEvent
                    // subscription however often documents are opened or switched; a bare += would
                    // add one more call per open.
                    AnalysisDesignManager.Instance.RaiseDesignChangedEvent -= AnalysisDataController.HandleDesignChangedEvent;
                    AnalysisDesignManager.Instance.RaiseDesignChangedEvent += AnalysisDataController.HandleDesignChangedEvent;

                    AnalysisDesignBrowser.Instance.Initialize();
                }
            }

            /// <summary>
            /// Runs after each Revit transaction; the finally block pops the Revit document
            /// context, also when an error is logged and rethrown.
            /// </summary>
            private void OnDocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
            {
                try
                {
                    if (e == null) return;

                    Document doc = e.GetDocument();
                    Application.Instance.pushRevitDocumentContext(doc);

                    // For commit and undo, modified elements are post-processed, and the subsystem
                    // combo is marked dirty when its views may have changed.
                    if (e.Operation == UndoOperation.TransactionCommitted || e.Operation == UndoOperation.TransactionUndone)
                    {
                        AnalysisDesignWorkflow.DoModificationPostprocessing(doc, e.GetModifiedElementIds());
                        var added = e.GetAddedElementIds().Select(i => doc.GetElement(i)).Where(i => i is Autodesk.Revit.DB.View).ToList();
                        // Any newly added view marks the combo dirty; only if none was added are
                        // deleted ids checked, e.g. deleting element 42 while SubsystemViewIDs
                        // contains 42 also sets the flag.
                        if (added.Count > 0) SubsystemIntegration.SubsystemComboIsDirty = true;
                        if (!SubsystemIntegration.SubsystemComboIsDirty)
                        {
                            var deleted = e.GetDeletedElementIds().Select(id => id.IntegerValue).ToList();
                            if (deleted.Any(i => SubsystemIntegration.SubsystemViewIDs.Contains(i))) SubsystemIntegration.SubsystemComboIsDirty = true;
                        }
                    }
                    else if (e.Operation == UndoOperation.TransactionRedone)
                    {
                        // Redo always marks the subsystem combo dirty, then either schedules
                        // redone analytical elements or drops the followers of deleted elements.
                        SubsystemIntegration.SubsystemComboIsDirty = true;
                        bool isStructural = false;
                        ICollection<ElementId> added = null;
                        // With no designs in the manager, added stays null and isStructural stays
                        // false, so the deletion branch below runs.
                        if (!AnalysisDesignManager.Instance.IsEmpty)
                        {
                            // Only analytical columns, beams and floors are considered as redone
                            // additions.
                            ElementFilter filter = new LogicalOrFilter(new List<ElementFilter>
                            {
                                new ElementCategoryFilter(BuiltInCategory.OST_ColumnAnalytical),
                                new ElementCategoryFilter(BuiltInCategory.OST_BeamAnalytical),
                                new ElementCategoryFilter(BuiltInCategory.OST_FloorAnalytical),
                            });

                            added = e.GetAddedElementIds(filter);
                            if (added.Count() > 0)
                            {
                                var propertyManager = new Analysis.Properties.PropertyManager(doc);
                                // The scan stops at the first element whose line or area
                                // properties name a non-blank Design; when no element has one,
                                // isStructural is false after the loop.
                                foreach (var element in added.Select(id => doc.GetElement(id)))
                                {
                                    Analysis.Properties.ESProperties esProperties = propertyManager.getProperties(element);
                                    if (esProperties is Analysis.Properties.ESLineProperties lineProperties)
                                    {
                                        isStructural = !string.IsNullOrWhiteSpace(lineProperties.Design);
                                    }
                                    else if (esProperties is Analysis.Properties.ESAreaProperties areaProperties)
                                    {
                                        isStructural = !string.IsNullOrWhiteSpace(areaProperties.Design);
                                    }

                                    if (isStructural) break;
                                }
                            }
                        }

                        // Once one designed element is found, every filtered added id is
                        // scheduled, not only that one, and deletions are not processed in this
                        // event.
                        if (isStructural && added != null && added.Count > 0)
                        {
                            added.ForEach(id =>
                            {
                                AnalysisDesignWorkflow.ScheduleElement(id);
                            });

                            // The rework is deferred to the next Idling event because the Revit
                            // API does not allow the document to be modified from a
                            // DocumentChanged handler.
                            Application.Instance.RevitUIApplication.Idling += OnIdlingUpdateAnalysisDesigns;
                        }
                        else
                        {
                            ICollection<ElementId> deleted = e.GetDeletedElementIds();
                            if (deleted.Count > 0)
                            {
                                // Deleted ids without a follower map to null and are filtered out,
                                // so Remove is called only with followers that exist.
                                List<DesignFollower> deletedFollowers = deleted.Select(id => AnalysisDesignManager.Instance.FindFollower(id.IntegerValue))
                                    .Where(follower => follower != null).ToList();
                                if (deletedFollowers.Count > 0)
                                {
                                    AnalysisDesignManager.Instance.Remove(deletedFollowers);
                                }
                            }
                        }
                    }
                }
                catch (Exception e1)
                {
                    Application.Instance.logError(e1.Message);
                    throw;
                }
                finally
                {
                    Application.Instance.popRevitDocumentContext();
                }
            }

            /// <summary>
            /// Unsubscribes before working, so each subscription made on redo triggers exactly one
            /// rework, applied to the active UI document.
            /// </summary>
            private void OnIdlingUpdateAnalysisDesigns(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
            {
                if (sender is UIApplication app)
                {
                    app.Idling -= OnIdlingUpdateAnalysisDesigns;
                    AnalysisDesignWorkflow.ReworkScheduledElementsAfterCopy(app.ActiveUIDocument.Document);
                }
            }

            /// <summary>
            /// Runs before synchronizing: writes the StoreSdbToCdbDataInDocument data and the
            /// manager data into the document; a document that is not current triggers an assert
            /// and nothing is stored.
            /// </summary>
            private void OnDocumentSynchronizingWithCentral(object sender, Autodesk.Revit.DB.Events.DocumentSynchronizingWithCentralEventArgs e)
            {
                if (e == null) return;

                Document document = e.Document;
                if (document == null) return;

                if (AnalysisDesignManager.Instance.CurrentDocumentHashCode != document.GetHashCode())
                {
                    Debug.rvt_assert(false, "Tried to synchronize wrong current document with central model");
                    return;
                }

                // Store data in document before synchronization
                CDBaseIntegration.StoreSdbToCdbDataInDocument(document);
                AnalysisDesignWorkflow.StoreAnalysisDesignManagerData(document);
            }

            /// <summary>
            /// After synchronizing, the document is brought back into the add-in: active Sdb check
            /// with true, subsystem panel refresh, manager data restore and browser rebuild.
            /// </summary>
            private void OnDocumentSynchronizedWithCentral(object sender, Autodesk.Revit.DB.Events.DocumentSynchronizedWithCentralEventArgs e)
            {
                if (e == null) return;

                Document document = e.Document;
                if (document == null) return;

                //Proceed after synchronization
                CDBaseIntegration.CheckAndUpdateActiveSdb(document, true);
                SubsystemIntegration.UpdateSubsystemPanelItems(document);
                AnalysisDesignWorkflow.RestoreAnalysisDesignManagerData(document);
                AnalysisDesignBrowser.Instance.Initialize();
            }

            /// <summary>
            /// Drops what the add-in holds for a closing document: the tasks of its design items,
            /// its manager data, its BrarerioDB instance and, outside AQS mode, its project
            /// directory.
            /// </summary>
            private void OnDocumentClosing(object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs e)
            {
                if (e == null) return;

                Document document = e.Document;
                if (document == null) return;

                // When another document is current, its hash is saved and the closing document is
                // made current for the two manager calls below, then restored; e.g. current 111
                // and closing 222: the current becomes 222, its tasks are removed and 222 is
                // released, then the current returns to 111. If the closing document is already
                // current, the saved value stays 0 and nothing is restored.
                int currentDocumentHash = 0;
                if (AnalysisDesignManager.Instance.CurrentDocumentHashCode != document.GetHashCode())
                {
                    currentDocumentHash = AnalysisDesignManager.Instance.CurrentDocumentHashCode;
                    AnalysisDesignManager.Instance.CurrentDocumentHashCode = document.GetHashCode();
                }

                // Tasks are keyed by the string form of each design item's handle.
                AnalysisDesignManager.Instance.GetDesignItems().ForEach(d => { AnalysisTaskManager.Instance.RemoveTasks(d.Handle.ToString()); });
                AnalysisDesignManager.Instance.ReleaseDocument(document.GetHashCode());

                if (currentDocumentHash != 0) AnalysisDesignManager.Instance.CurrentDocumentHashCode = currentDocumentHash;

                DB.BrarerioDB.ReleaseInstance(document);

                if (!AQS.IsAQS) AnalysisDesignUtil.CleanUpProjectDirectory(document);

            }

            /// <summary>
            /// Called with the newly active document; re-registration happens only when the current
            /// document actually changes, while the subsystem panel and failure messages are
            /// refreshed on every switch.
            /// </summary>
            private void OnDocumentSwitched(Document doc)
            {
                if (AnalysisDesignManager.Instance.CurrentDocumentHashCode != doc.GetHashCode())
                {
                    AnalysisDesignManager.Instance.CurrentDocumentHashCode = doc.GetHashCode();
                    AnalysisDesignManager.Instance.RaiseDesignChangedEvent -= AnalysisDataController.HandleDesignChangedEvent;
                    AnalysisDesignManager.Instance.RaiseDesignChangedEvent += AnalysisDataController.HandleDesignChangedEvent;
                    AnalysisDesignBrowser.Instance.Initialize();
                }

                SubsystemIntegration.UpdateSubsystemPanelItems(doc);
                Revit.Supplements.FailureHandler.ClearMessages();
            }

            private void OnDocumentSaving(object sender, Autodesk.Revit.DB.Events.DocumentSavingEventArgs e)
            {
                if (e == null) return;

                Autodesk.Revit.DB.Document document = e.Document;
                if (document == null) return;

                // Saving a document that is not current is skipped, so only the current document
                // has its manager data written.
                if (AnalysisDesignManager.Instance.CurrentDocumentHashCode != document.GetHashCode()) return; //saving inactive document...

                // References are purged before storing, and UpdateCdbFromSdb runs only when
                // StoreSdbToCdbDataInDocument returns true.
                AnalysisDesignWorkflow.PurgeAnalysisDesignReferences(document);
                if (CDBaseIntegration.StoreSdbToCdbDataInDocument(document)) CDBaseIntegration.UpdateCdbFromSdb(document);
                AnalysisDesignWorkflow.StoreAnalysisDesignManagerData(document);
            }

            /// <summary>
            /// Save As stores data and cleans up only when the document already has a path, then
            /// detaches every design from its earlier results under the new file path.
            /// </summary>
            private void OnDocumentSavingAs(object sender, Autodesk.Revit.DB.Events.DocumentSavingAsEventArgs e)
            {
                if (e == null) return;

                Document document = e.Document;
                if (document == null) return;

                // A document with a blank PathName skips storing and directory clean-up.
                if (!string.IsNullOrWhiteSpace(document.PathName))
                {
                    CDBaseIntegration.StoreSdbToCdbDataInDocument(document);
                    AnalysisDesignWorkflow.PurgeAnalysisDesignReferences(document);
                    AnalysisDesignWorkflow.StoreAnalysisDesignManagerData(document);
                    AnalysisDesignUtil.CleanUpProjectDirectory(document);
                }

                // Tasks, the BrarerioDB instance and failure messages are released for every
                // design item whatever the PathName.
                AnalysisDesignManager.Instance.GetDesignItems().ForEach(d => { AnalysisTaskManager.Instance.RemoveTasks(d.Handle.ToString()); });
                DB.BrarerioDB.ReleaseInstance(document);
                Revit.Supplements.FailureHandler.ClearMessages();

                // Each design is reset to NotCalculated, and its output path is recomputed for its
                // category under the new path e.PathName.
                AnalysisDesignManager.Instance.GetDesignItems().ForEach(d =>
                {
                    d.CalculationState = DesignCalculationState.NotCalculated;
                    d.CalculationOutputPath = AnalysisDesignUtil.DesignSubdirectoryPath(e.PathName, d.Category);
                });

                int hashCode = document.GetHashCode();
                // When the document's hash no longer equals the current hash, RenameDocument moves
                // the manager's entry from the old hash to the new one before the assert fires.
                if (hashCode != AnalysisDesignManager.Instance.CurrentDocumentHashCode)
                {
                    AnalysisDesignManager.Instance.RenameDocument(AnalysisDesignManager.Instance.CurrentDocumentHashCode, hashCode);
                    Debug.rvt_assert(false, "Document's hash code has changed!");
                }
            }

            /// <summary>
            /// Selects the subsystem item that matches the activated view, then toggles the
            /// show-results ribbon button.
            /// </summary>
            private void OnViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
            {
                UIApplication app = sender as UIApplication;
                Document doc = e.CurrentActiveView.Document;

                // Views of a document that is not current skip selection and fall through to
                // clearing it.
                bool isSelectedFor3DSelectionView = AnalysisDesignManager.Instance.CurrentDocumentHashCode == doc.GetHashCode();
                if (isSelectedFor3DSelectionView)
                {
                    //select system
                    isSelectedFor3DSelectionView = false;

                    string systemName;
                    BrareRio.DBUtils.Parameters.readParameter(e.CurrentActiveView, BrareRio.SharedParameter.Parameter.BrareRio_SubsystemName, out systemName);

                    // A view tagged with a subsystem name selects that subsystem with its stage
                    // path; otherwise the view is compared with the main system export view stored
                    // in the project dictionary.
                    if (!string.IsNullOrWhiteSpace(systemName))
                    {
                        string stageName = string.Empty;
                        BrareRio.DBUtils.Parameters.readParameter(e.CurrentActiveView, BrareRio.SharedParameter.Parameter.BrareRio_SubsystemPath, out stageName);

                        SubsystemIntegration.SetCurrentSystemItem(app, systemName, stageName);
                        isSelectedFor3DSelectionView = true;
                    }
                    else
                    {
                        BrareRio.DBUtils.ProjectDictionaryAccess pacc = new BrareRio.DBUtils.ProjectDictionaryAccess(doc);
                        if (pacc.deserializeFromDictionary(SystemGenerateData.ProjectDependendData.Key, out SystemGenerateData.ProjectDependendData sysdata))
                        {
                            if (sysdata != null)
                            {
                                if (sysdata.MainSystemExportViewUniqueID == e.CurrentActiveView.UniqueId)
                                {
                                    SubsystemIntegration.SetCurrentSystemMainItem(app);
                                    isSelectedFor3DSelectionView = true;
                                }
                            }
                        }
                    }
                }

                // Any view not matched above clears the current system item with an empty name and
                // stage.
                if (!isSelectedFor3DSelectionView)
                {
                    SubsystemIntegration.SetCurrentSystemItem(app, string.Empty, string.Empty);
                }

                var viewVisualiser = ResultsVisualiser.Instance.GetVisualiserForView(e.CurrentActiveView);
                // A missing visualiser counts as disabled; e.g. with no visualiser,
                // isVisualizerEnabled is false and setShowResultsButton receives true.
                bool isVisualizerEnabled = viewVisualiser?.ConfigData.IsEnabled ?? false;
                RevitRibbonHelper.setShowResultsButton(!isVisualizerEnabled, app);
            }

            /// <summary>
            /// A result display switched on or off, or results imported: the visible result views
            /// are updated in the Revit context.
            /// </summary>
            private void OnTriggerResultVisualisation(object sender, TriggerResultVisualisationEventArgs e)
            {
                Application.Instance.executeInRevitContext(ResultsDisplayWorker.UpdateVisibleResultViews, e.View);
            }

            /// <summary>
            /// Logs out of licensing first, then stops metrics, and stops logging last.
            /// </summary>
            private void OnApplicationClosing(object sender, Autodesk.Revit.UI.Events.ApplicationClosingEventArgs eargs)
            {
                Revit.LicenseManagerBrareRio.logout();
                DllInitializer.StopMetrics();
                DllInitializer.StopLogging();
            }
        }
    }
}
