/*
 * Loads structural analysis results from a cdb file and turns them into display data on the
 * elements of a Revit document. Every read opens the file afresh and re-reads the load-case and
 * design-case lists. It then converts mesh, member, area, support and reinforcement records into
 * MeshResults or CaseResults, which are cached in base-class dictionaries keyed by case id.
 * CheckSourceForChanges uses CdbUpdateManager to detect file changes, clears the caches and queues
 * new reads through ResultsProvider. ReadResults later serves one queued item at a time. Records
 * are matched to Revit elements by their Guid string, and cut-line data is gathered per case and
 * post-processed once after all elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.Data.Info;
using BrareRio.Analysis.Texts;
using BrareRio.DB;
using BrareRio.Revit;
using AreaReinforcement = BrareRio.Analysis.Data.AreaReinforcement;
using LoadCase = BrareRio.Analysis.Data.Info.LoadCase;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Result source backed by a cdb file on disk. It holds the case lists read from the file and
    /// fills the base-class result caches on demand, one case or the mesh per ReadResults call.
    /// </summary>
    public class CDBResults : SourceResults
    {
        /// <summary>
        /// Full path of the cdb file. It is opened again on every update, check and read, and its
        /// last backslash-separated segment is shown in progress messages.
        /// </summary>
        public string CdbPath { get; }
        /// <summary>
        /// How many load cases and design cases are queued for eager reading after a reset. With 1,
        /// only the first key of each case dictionary is queued.
        /// </summary>
        readonly int _firstCasesToRead = 1;
        /// <summary>
        /// Tracks the cdb state last seen for the system, the cases and the reinforcement, so that
        /// checks can tell whether the file changed since then.
        /// </summary>
        public CdbUpdateManager UpdateManager { get; }
        /// <summary>
        /// Design cases grouped by id: one id can map to several DesignCase entries, because
        /// readCases appends every entry with the same id to one list.
        /// </summary>
        public Dictionary<int, List<DesignCase>> DesignCases { get; set; } = new Dictionary<int, List<DesignCase>>();
        /// <summary>
        /// The constructor only stores the path and creates the update manager; no file is touched
        /// until UpdateCases, CheckSourceForChanges or ReadResults runs.
        /// </summary>
        public CDBResults(Document doc, string systemPath) : base(doc, ResultSource.Cdb)
        {
            CdbPath = systemPath;
            UpdateManager = new CdbUpdateManager(this);
        }

        /// <summary>
        /// Counts distinct design-case ids, not individual DesignCase entries.
        /// </summary>
        protected override int DesigncaseCount => DesignCases.Count;
        /// <summary>
        /// A mesh is reported as available whenever the last open, check or read succeeded, because
        /// IsReadable is the only thing tested here.
        /// </summary>
        public override bool HasMeshResult()
        {
            return IsReadable;
        }
        /// <summary>
        /// Looks up the id in the case list read from the file, not in the cached results, so true
        /// means the case exists even if its results are not loaded yet. Any case type other than
        /// load case or design case gives false.
        /// </summary>
        public override bool HasCaseResult(CaseType type, int caseId)
        {
            bool result;
            if (type == CaseType.Loadcase)
            {
                result = _loadCases.ContainsKey(caseId);
            }
            else if (type == CaseType.Designcase)
            {
                result = DesignCases.ContainsKey(caseId);
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Builds id-to-title pairs for every design-case id. The title is the name of the first
        /// entry under that id whose name is not blank; if all names are blank or empty, the title
        /// is "". For example, entries named "" and "ULS" give "ULS".
        /// </summary>
        public override Dictionary<int, String> GetDesigncases()
        {
            Dictionary<int, String> newLC2Title = new Dictionary<int, string>();
            foreach (KeyValuePair<int, List<DesignCase>> pair in DesignCases)
            {
                string title = "";
                IEnumerable<DesignCase> designCases = pair.Value.Where(e => !string.IsNullOrWhiteSpace(e.Name));
                if (designCases.Any())
                {
                    title = designCases.First().Name;
                }

                newLC2Title.Add(pair.Key, title);
            }

            return newLC2Title;
        }

        /// <summary>
        /// Drops every cached mesh, case and cut-line result after the system changed. It then
        /// rebuilds the reading queue: the queue is cleared, the mesh is queued with the priority
        /// arguments 0 and 1, and then the first load cases and design cases are queued.
        /// </summary>
        private void reInit()
        {
            _results = new Dictionary<int, CaseResults>();
            _mesh_results = null;
            // Setting this to null makes the next ReadResults call collect the cut lines again.
            _cutLines = null;
            _cutLineStruc = new Dictionary<string, Dictionary<string, CutLineAreaInfo>>();
            _cutlineRanges = new Dictionary<string, List<(double, double)>>();

            // Clearing first keeps items queued for the old state of the file from being read
            // after the reset.
            ResultsProvider.Instance.ReadingQueueClear(Doc, ResultSourceType, CdbPath);
            ResultsProvider.Instance.ReadingQueueAddSetPrio(Doc, ResultSourceType, CdbPath, GlobalResultType.Mesh, 0, 1);

            int cntr = 0;
            // Only the first _firstCasesToRead load-case ids, in dictionary order, are queued
            // here; other cases are left for later requests.
            foreach (var lc in _loadCases.Keys)
            {
                // The post-increment compares the count taken before this item, so with a limit of
                // 1 the first key is queued and the loop stops at the second key.
                if (cntr++ >= _firstCasesToRead)
                {
                    break;
                }

                ResultsProvider.Instance.ReadingQueueAdd(Doc, ResultSourceType, CdbPath, GlobalResultType.Loadcase,
                    lc);
            }

            // Reinforcement caches and queue items are reset too, because a system change also
            // invalidates design results.
            reInitReinforcements();
        }
        /// <summary>
        /// Clears only the cached reinforcement results and queues the first _firstCasesToRead
        /// design-case ids. CheckSourceForChanges calls it alone when only reinforcement data
        /// changed, so load-case and mesh results survive.
        /// </summary>
        private void reInitReinforcements()
        {
            _reinforcement_results = new Dictionary<int, CaseResults>();

            int cntr = 0;
            foreach (var dc in DesignCases.Keys)
            {
                // Returning here has the same effect as breaking out of the loop, because nothing
                // follows the loop.
                if (cntr++ >= _firstCasesToRead)
                {
                    return;
                }

                ResultsProvider.Instance.ReadingQueueAdd(Doc, ResultSourceType, CdbPath,
                    GlobalResultType.Designcase, dc);
            }
        }

        /// <summary>
        /// Checks out a license from the license manager with the given string key. Any status
        /// other than zero counts as failure; the message filled in by the call is not used.
        /// </summary>
        private bool login()
        {
            string msg = string.Empty;
            LicenseManagerBrareRio.LicenseStatus loginResult = LicenseManagerBrareRio.Instance.login("GENF", ref msg);
            if (loginResult != 0)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Refreshes the case lists from the file, but only when the update manager reports changed
        /// cases. Without a license it returns false at once and leaves IsReadable unchanged. A
        /// missing file, an open error or any exception sets IsReadable to false.
        /// </summary>
        public override bool UpdateCases()
        {
            bool success = true;

            // check for license
            if (!login())
            {
                return false;
            }

            try
            {
                using (FileCdb cdb = new FileCdb())
                {
                    if (File.Exists(CdbPath) && cdb.open(CdbPath) == CdbError.OK)
                    {
                        // When nothing changed, the file is only opened and closed, and the method
                        // still reports success.
                        if (this.UpdateManager.HasChangesCases(cdb))
                        {
                            using (AnalysisModel am = new AnalysisModel(cdb.Index))
                            {
                                AnalysisResultReader ar = am.Result;

                                readCases(ar);

                                // The new case state is stored only after readCases finished, so
                                // an exception inside readCases leaves the old state and the next
                                // call tries again.
                                this.UpdateManager.SetCurrentStateCases(cdb);
                            }
                        }
                    }
                    else
                    {
                        success = false;
                    }
                }
            }
            catch (Exception)
            {
                success = false;
            }

            IsReadable = success;
            return success;
        }
        /// <summary>
        /// Reads one queued item: the mesh, or the results of one load case or design case. The
        /// parameters i and di are forwarded as the item's position and share of the overall
        /// progress. Any exception sets IsReadable to false and is shown only in debug mode; the
        /// method returns success instead of throwing.
        /// </summary>
        public override bool ReadResults(GlobalResultType type, int caseId, IProgress<int> progressPercentage = null,
            IProgress<string> progressInfo = null, int i = 0, double di = 0.0)
        {
            bool success = true;

            try
            {
                using (FileCdb cdb = new FileCdb())
                {
                    if (File.Exists(CdbPath) && cdb.open(CdbPath) == CdbError.OK)
                    {
                        using (AnalysisModel am = new AnalysisModel(cdb.Index))
                        {
                            // The transform must be set on the analysis model before any results
                            // or data are read from it, so that coordinates arrive in the
                            // document's system.
                            setAnalysisModelTransform(Doc, cdb, am);

                            AnalysisResultReader ar = am.Result;
                            AnalysisDataReader ad = am.Data;

                            // Case lists are re-read on every call, so the case checks in the
                            // design readers always see the current file contents.
                            readCases(ar);

                            // Cut lines are collected only once after each reset; reInit sets
                            // _cutLines back to null so they are collected again.
                            if (_cutLines == null)
                            {
                                collectResultCutlines();
                            }

                            if (type == GlobalResultType.Mesh)
                            {
                                readMeshResults(ad, progressPercentage, progressInfo, i, di);
                            }
                            else
                            {
                                // The global type is mapped to a case type, and readResultsForCase
                                // handles load cases and design cases.
                                CaseType caseType = ResultsProvider.MapGlobalResultTypeToCaseType(type);
                                readResultsForCase(ar, caseType, caseId, progressPercentage, progressInfo, i, di);
                            }
                        }
                    }
                    else
                    {
                        success = false;
                    }
                }
            }
            catch (Exception exc)
            {
                success = false;

                if (ResultsVisualiser.DEBUGMODE)
                {
                    System.Windows.MessageBox.Show(exc.InnerException + "\n" + exc.Message + "\n" + exc.StackTrace,
                        "exception while processing queueItem");
                }
            }

            IsReadable = success;
            return success;
        }

        /// <summary>
        /// Passes the cdb-to-Revit transform to the analysis model. It reads the coordinate-system
        /// choice from the document's settings, builds a system converter for it, and falls back to
        /// the identity when the converter has no transform. Any failure is swallowed and shown
        /// only in debug mode, and the model keeps whatever transform it had.
        /// </summary>
        private static void setAnalysisModelTransform(Document doc, FileCdb cdb, AnalysisModel aModel)
        {
            try
            {
                FeaxProjectCommonSettings commonSettings = new FeaxProjectCommonSettings();
                commonSettings.ReadFromDocument(doc);

                BrarerioSystem cdbAccess = new BrarerioSystem(cdb);
                var sysconv = cdbAccess.CreateSystemConverter(doc, commonSettings.CoordinateSystemType);
                Autodesk.Revit.DB.Transform t = (sysconv as SystemConverter).TransformFromCdb ??
                                                Autodesk.Revit.DB.Transform.Identity;

                // The transform is handed over as four 3-element arrays: the X, Y and Z basis
                // vectors and the origin, each in X, Y, Z order.
                aModel.SetTransformation(new double[] { t.BasisX.X, t.BasisX.Y, t.BasisX.Z },
                    new double[] { t.BasisY.X, t.BasisY.Y, t.BasisY.Z },
                    new double[] { t.BasisZ.X, t.BasisZ.Y, t.BasisZ.Z },
                    new double[] { t.Origin.X, t.Origin.Y, t.Origin.Z });
            }
            catch (Exception exc)
            {
                if (ResultsVisualiser.DEBUGMODE)
                {
                    System.Windows.MessageBox.Show(exc.InnerException + "\n" + exc.Message + "\n" + exc.StackTrace,
                        "exception while setting analysis model transform");
                }
            }
        }

        /// <summary>
        /// Compares the file with the state last recorded by the update manager and clears caches
        /// accordingly. A system change triggers the full reInit and takes precedence; otherwise a
        /// reinforcement change triggers only reInitReinforcements. The casesChanged output is
        /// always false here. An open failure or exception sets IsReadable to false.
        /// </summary>
        public override void CheckSourceForChanges(out bool casesChanged)
        {
            casesChanged = false;
            bool success = true;

            using (FileCdb cdb = new FileCdb())
            {
                // The existence check comes first, so open is not attempted on a missing path.
                if (!File.Exists(CdbPath) || cdb.open(CdbPath) != CdbError.OK)
                {
                    success = false;
                    if (ResultsVisualiser.DEBUGMODE)
                    {
                        System.Windows.MessageBox.Show("Unable to open cdb: " + CdbPath);
                    }
                }
                else
                {
                    try
                    {
                        if (this.UpdateManager.HasChangesSystem(cdb))
                        {
                            this.reInit();
                            // The current state is recorded only after the queue was rebuilt, so
                            // the same change is not reported again on the next check.
                            this.UpdateManager.SetCurrentState(cdb);
                        }
                        else if (this.UpdateManager.HasChangesReinforcement(cdb))
                        {
                            this.reInitReinforcements();
                            this.UpdateManager.SetCurrentState(cdb);
                        }
                    }
                    catch (Exception exc)
                    {
                        success = false;

                        if (ResultsVisualiser.DEBUGMODE)
                        {
                            System.Windows.MessageBox.Show(
                                exc.InnerException + "\n" + exc.Message + "\n" + exc.StackTrace,
                                "exception getting cdb updateNumber");
                        }
                    }
                }
            }

            IsReadable = success;

            return;
        }

        /// <summary>
        /// Replaces both case lists with what the file holds now. Load cases whose type is
        /// Combination are skipped, and for a repeated load-case id only the first entry is kept.
        /// Design cases are grouped, and every entry under a repeated id is kept.
        /// </summary>
        private void readCases(AnalysisResultReader results_reader)
        {
            List<LoadCase> loadCases = results_reader.GetLoadCases();
            List<DesignCase> designCases = results_reader.GetDesignCases();

            // Both collections are cleared first, so cases removed from the file also disappear
            // here.
            _loadCases.Clear();
            DesignCases.Clear();

            foreach (LoadCase lc in loadCases)
            {
                if (!_loadCases.ContainsKey(lc.Id))
                {
                    if (lc.Type != LoadCase.TypeEnum.Combination)
                    {
                        // combination of combinations is not supported, causes errorr in case file loading
                        _loadCases.Add(lc.Id, lc);
                    }
                }
            }

            foreach (DesignCase lc in designCases)
            {
                // Fetches the list for this id or creates and registers an empty one, so later
                // entries with the same id land in the same list.
                List<DesignCase> _dcs;
                if (!DesignCases.TryGetValue(lc.Id, out _dcs))
                {
                    _dcs = new List<DesignCase>();
                    DesignCases.Add(lc.Id, _dcs);
                }

                _dcs.Add(lc);
            }
        }
        /// <summary>
        /// Builds the mesh result once and caches it. Later calls return at once until reInit sets
        /// _mesh_results back to null. Progress is reported as 100 × i × di truncated; for example,
        /// i = 2 and di = 0.25 gives 50.
        /// </summary>
        private void readMeshResults(AnalysisDataReader data_reader, IProgress<int> progressPercentage = null,
            IProgress<string> progressInfo = null, int i = 0, double di = 0.0)
        {
            if (_mesh_results != null)
            {
                return;
            }

            int percentage = (int)(100.0 * (i * di));
            progressPercentage?.Report(percentage);

            // The doubled braces leave a literal {0} in the localized template, which
            // string.Format below fills with the file name.
            string status = $"{TextResources.Instance.GetString("STR_READING")}: {{0}}, {TextResources.Instance.GetString("STR_TYPE")}: {TextResources.Instance.GetString("STR_MESH")}";
            // Only the part after the last backslash is shown; a path without a backslash is shown
            // whole.
            string status_info = string.Format(status, CdbPath.Split('\\').Last());
            progressInfo?.Report(status_info);

            MeshResults meshRes = new MeshResults(this);

            try
            {
                List<StructuralArea> areaInfo = data_reader.GetStructuralAreaInfos();

                createMeshResults(areaInfo, meshRes);
            }
            catch (Exception exc)
            {
                if (ResultsVisualiser.DEBUGMODE)
                {
                    System.Windows.MessageBox.Show(exc.InnerException + "\n" + exc.Message + "\n" + exc.StackTrace,
                        "exception while reading/processing mesh information");
                }
            }

            // The object is stored even when reading or processing threw, so later calls return
            // early with whatever was built before the error.
            _mesh_results = meshRes;
        }
        /// <summary>
        /// Builds and caches the result of one load case or design case. Cases already in their
        /// cache return at once. The shared cut-line accumulators are emptied before and after, so
        /// data from another case never mixes in. The color scale and the scale are processed once
        /// all values are set.
        /// </summary>
        private void readResultsForCase(AnalysisResultReader results_reader, CaseType caseType, int caseId,
            IProgress<int> progressPercentage = null, IProgress<string> progressInfo = null, int i = 0,
            double di = 0.0)
        {
            // && binds tighter than ||, so each cache is checked only for its own case type.
            if (caseType == CaseType.Loadcase && _results.ContainsKey(caseId) ||
                caseType == CaseType.Designcase && _reinforcement_results.ContainsKey(caseId))
            {
                return;
            }

            CaseResults lcRes = new CaseResults(this, caseType, caseId);

            _cutLineResults.Clear();
            _cutLineReinforcementResults.Clear();

            if (lcRes.Type == CaseType.Loadcase)
            {
                readResultsForLoadCase(results_reader, lcRes, progressPercentage, progressInfo, i, di);
            }

            if (lcRes.Type == CaseType.Designcase)
            {
                readResultsForDesignCase(results_reader, lcRes, progressPercentage, progressInfo, i, di);
            }

            // Both cut-line builders run for either case type. The accumulator that was not filled
            // for this case type is empty, because it was just cleared.
            createCutLineResults(lcRes);
            createCutLineReinforcementResults(lcRes);

            _cutLineResults.Clear();
            _cutLineReinforcementResults.Clear();

            // Scales are computed only after every element result was added, so they cover the
            // whole case.
            lcRes.ProcessColorScale();
            lcRes.ProcessScale();

            if (lcRes.Type == CaseType.Loadcase)
            {
                _results.Add(lcRes.CaseId, lcRes);
            }

            if (lcRes.Type == CaseType.Designcase)
            {
                _reinforcement_results.Add(lcRes.CaseId, lcRes);
            }
        }
        /// <summary>
        /// Runs the member, area and support readers for one load case in three groups and reports
        /// progress before each group. Each reader is wrapped in its own try block, so one that
        /// fails still lets the remaining readers add their elements to the case.
        /// </summary>
        private void readResultsForLoadCase(AnalysisResultReader results_reader, CaseResults caseResults,
            IProgress<int> progressPercentage = null, IProgress<string> progressInfo = null, int i = 0,
            double di = 0.0)
        {
            // Each tuple pairs the label shown in the progress text with the readers run for that
            // group.
            List<(string assignment, List<Action<AnalysisResultReader, CaseResults>> actions)> queries =
                new List<(string, List<Action<AnalysisResultReader, CaseResults>>)>();

            List<Action<AnalysisResultReader, CaseResults>> memberResults =
                new List<Action<AnalysisResultReader, CaseResults>>();
            List<Action<AnalysisResultReader, CaseResults>> areaResults =
                new List<Action<AnalysisResultReader, CaseResults>>();
            List<Action<AnalysisResultReader, CaseResults>> supportResults =
                new List<Action<AnalysisResultReader, CaseResults>>();

            memberResults.Add(getBeamResults);
            memberResults.Add(getColumnResults);

            areaResults.Add(getAreaResults);

            supportResults.Add(getSupportResultsNodal);
            supportResults.Add(getSupportResultsResultants);
            supportResults.Add(getSupportResultsDistributed);
            supportResults.Add(getSupportResultsAveraged);

            queries.Add(("Member Results", memberResults));
            queries.Add(("Area Results", areaResults));
            queries.Add(("Support Results", supportResults));

            // Each group gets an equal share of this item's progress: with three groups, loc_di is
            // 1/3.
            double loc_di = 1.0 / queries.Count;
            int cntr = 0;

            string status = $"{TextResources.Instance.GetString("STR_READING")}: {{0}}, {TextResources.Instance.GetString("STR_LOADCASE")}: {{1}}, {TextResources.Instance.GetString("STR_TYPE")}: {{2}}";

            foreach ((string assignment, List<Action<AnalysisResultReader, CaseResults>> actions) query in queries)
            {
                // For example, i = 1 and di = 0.5 give 50, 66 and 83 for the three groups, because
                // the value is truncated to an int.
                int percentage = (int)(100.0 * (i * di + (cntr++ * loc_di * di)));
                progressPercentage?.Report(percentage);

                string status_info = string.Format(status, CdbPath.Split('\\').Last(), caseResults.CaseId, query.assignment);
                progressInfo?.Report(status_info);

                foreach (Action<AnalysisResultReader, CaseResults> action in query.actions)
                {
                    try
                    {
                        action(results_reader, caseResults);
                    }
                    catch (Exception exc)
                    {
                        if (ResultsVisualiser.DEBUGMODE)
                        {
                            System.Windows.MessageBox.Show(exc.InnerException + "\n" + exc.Message + "\n" + exc.StackTrace,
                                "exception while reading/processing results");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the reader for the beam results of this one case at the extreme locations only and
        /// adds them to the case with the beam scale types.
        /// </summary>
        private void getBeamResults(AnalysisResultReader results_reader, CaseResults lcRes)
        {
            List<int> loadCaseIds = new List<int> { lcRes.CaseId };
            BeamResultCollection list = results_reader.GetBeamResults(loadCaseIds, Locations.AllExtremesOnly);
            createLineResults(list, lcRes, ResultType.Nodal, true);
        }

        /// <summary>
        /// Same as getBeamResults, but for columns. The false flag selects the column scale types
        /// and the column category.
        /// </summary>
        private void getColumnResults(AnalysisResultReader results_reader, CaseResults lcRes)
        {
            List<int> loadCaseIds = new List<int> { lcRes.CaseId };
            ColumnResultCollection list = results_reader.GetColumnResults(loadCaseIds, Locations.AllExtremesOnly);
            createLineResults(list, lcRes, ResultType.Nodal, false);
        }

        /// <summary>
        /// Nodal point support forces are drawn as vectors; createSupportResults uses its point
        /// branch when an element has exactly one record.
        /// </summary>
        private void getSupportResultsNodal(AnalysisResultReader results_reader, CaseResults lcRes)
        {
            List<int> loadCaseIds = new List<int> { lcRes.CaseId };
            SupportForceCollection list =
                results_reader.GetSupportForces(loadCaseIds, ForceType.SupportPointForcesNodal);
            createSupportResults(list, true, lcRes, ResultType.Nodal);
        }

        /// <summary>
        /// Resultant support forces are also drawn as vectors, but tagged with the Resultant result
        /// type.
        /// </summary>
        private void getSupportResultsResultants(AnalysisResultReader results_reader, CaseResults lcRes)
        {
            List<int> loadCaseIds = new List<int> { lcRes.CaseId };
            SupportForceCollection list =
                results_reader.GetSupportForces(loadCaseIds, ForceType.SupportPointForcesResultants);
            createSupportResults(list, true, lcRes, ResultType.Resultant);
        }

        /// <summary>
        /// Distributed line support forces are drawn as scalars along the support curve, with the
        /// distributed scale types.
        /// </summary>
        private void getSupportResultsDistributed(AnalysisResultReader results_reader, CaseResults lcRes)
        {
            List<int> loadCaseIds = new List<int> { lcRes.CaseId };
            SupportForceCollection list =
                results_reader.GetSupportForces(loadCaseIds, ForceType.SupportLineForcesDistributed);
            createSupportResults(list, false, lcRes, ResultType.Distributed);
        }

        /// <summary>
        /// Averaged support forces take the scalar branch like the distributed ones, tagged
        /// Averaged.
        /// </summary>
        private void getSupportResultsAveraged(AnalysisResultReader results_reader, CaseResults lcRes)
        {
            List<int> loadCaseIds = new List<int> { lcRes.CaseId };
            SupportForceCollection list = results_reader.GetSupportForces(loadCaseIds, ForceType.SupportForcesAveraged);
            createSupportResults(list, false, lcRes, ResultType.Averaged);
        }

        /// <summary>
        /// Requests all area result types for the case and adds them as nodal area results and
        /// cut-line data.
        /// </summary>
        private void getAreaResults(AnalysisResultReader results_reader, CaseResults lcRes)
        {
            List<int> loadCaseIds = new List<int> { lcRes.CaseId };
            AreaResultCollection list = results_reader.GetAreaResults(loadCaseIds, AreaResultType.All);
            createAreaResults(list, lcRes, ResultType.Nodal);
        }

        /// <summary>
        /// Design-case counterpart of readResultsForLoadCase: member and area reinforcement readers
        /// in two groups. Each group gets half of this item's progress share, and each reader has
        /// its own try block.
        /// </summary>
        private void readResultsForDesignCase(AnalysisResultReader results_reader, CaseResults caseResults,
            IProgress<int> progressPercentage = null, IProgress<string> progressInfo = null, int i = 0,
            double di = 0.0)
        {
            List<(string assignment, List<Action<AnalysisResultReader, CaseResults>> actions)> queries =
                new List<(string, List<Action<AnalysisResultReader, CaseResults>>)>();

            List<Action<AnalysisResultReader, CaseResults>> memberResults =
                new List<Action<AnalysisResultReader, CaseResults>>();
            List<Action<AnalysisResultReader, CaseResults>> areaResults =
                new List<Action<AnalysisResultReader, CaseResults>>();

            memberResults.Add(getDesignElementReinforcement);
            memberResults.Add(getBeamReinforcement);
            memberResults.Add(getColumnReinforcement);

            areaResults.Add(getAreaReinforcement);

            queries.Add(("Member Reinforcement Results", memberResults));
            queries.Add(("Area Reinforcement Results", areaResults));

            string status = $"{TextResources.Instance.GetString("STR_READING")}: {{0}}, {TextResources.Instance.GetString("STR_DESIGNCASE")}: {{1}}, {TextResources.Instance.GetString("STR_TYPE")}: {{2}}";

            double loc_di = 1.0 / queries.Count;
            int cntr = 0;

            foreach ((string assignment, List<Action<AnalysisResultReader, CaseResults>> actions) query in queries)
            {
                int percentage = (int)(100.0 * (i * di + (cntr++ * loc_di * di)));
                progressPercentage?.Report(percentage);

                string status_info = string.Format(status, CdbPath.Split('\\').Last(), caseResults.CaseId, query.assignment);
                progressInfo?.Report(status_info);

                foreach (Action<AnalysisResultReader, CaseResults> action in query.actions)
                {
                    try
                    {
                        action(results_reader, caseResults);
                    }
                    catch (Exception exc)
                    {
                        if (ResultsVisualiser.DEBUGMODE)
                        {
                            System.Windows.MessageBox.Show(exc.InnerException + "\n" + exc.Message + "\n" + exc.StackTrace,
                                "exception while reading/processing reinforcement results");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Queries design-element reinforcement only when some entry under this design-case id has
        /// the iterative line-steel design type. Otherwise nothing is read, so no request is made
        /// for data of another design type.
        /// </summary>
        private void getDesignElementReinforcement(AnalysisResultReader results_reader, CaseResults dcRes)
        {
            if (DesignCases.TryGetValue(dcRes.CaseId, out var lcList))
            {
                if (lcList.Where(dc =>
                        dc.Type == DesignCase.DesignType.Linesteel_Iterate
                      ).Any())
                {
                    List<int> designCaseIds = new List<int> { dcRes.CaseId };
                    List<DesignElementReinforcement> list =
                        results_reader.GetDesignElementReinforcement(designCaseIds);
                    createDesignElementReinforcementResults(list, dcRes, ResultType.Nodal);
                }
            }
        }
        /// <summary>
        /// Beam reinforcement is read only when this design-case id has a line-steel design entry.
        /// </summary>
        private void getBeamReinforcement(AnalysisResultReader results_reader, CaseResults dcRes)
        {
            if (DesignCases.TryGetValue(dcRes.CaseId, out var lcList))
            {
                if (lcList.Where(dc =>
                        dc.Type == DesignCase.DesignType.Linesteel_Design
                      ).Any())
                {
                    List<int> designCaseIds = new List<int> { dcRes.CaseId };
                    List<BeamReinforcement> list = results_reader.GetBeamReinforcement(designCaseIds);
                    createBeamReinforcementResults(list, dcRes, ResultType.Nodal);
                }
            }
        }
        /// <summary>
        /// Column reinforcement is read only when this design-case id has a column design entry.
        /// </summary>
        private void getColumnReinforcement(AnalysisResultReader results_reader, CaseResults dcRes)
        {
            if (DesignCases.TryGetValue(dcRes.CaseId, out var lcList))
            {
                if (lcList.Where(dc =>
                        dc.Type == DesignCase.DesignType.Column_Design
                      ).Any())
                {
                    List<int> designCaseIds = new List<int> { dcRes.CaseId };
                    List<ColumnReinforcement> list = results_reader.GetColumnReinforcement(designCaseIds);
                    createColumnReinforcementResults(list, dcRes, ResultType.Nodal);
                }
            }
        }
        /// <summary>
        /// Area reinforcement is read when this design-case id has either a basic or a detailed
        /// shell reinforcement entry.
        /// </summary>
        private void getAreaReinforcement(AnalysisResultReader results_reader, CaseResults dcRes)
        {
            if (DesignCases.TryGetValue(dcRes.CaseId, out var lcList))
            {
                if (lcList.Where(dc =>
                        dc.Type == DesignCase.DesignType.Shell_Basic_Reinforcement ||
                        dc.Type == DesignCase.DesignType.Shell_Detailed_Reinforcement
                      ).Any())
                {
                    List<int> designCaseIds = new List<int> { dcRes.CaseId };
                    List<AreaReinforcement> list = results_reader.GetAreaReinforcement(designCaseIds);
                    createAreaReinforcementResults(list, dcRes, ResultType.Nodal);
                }
            }
        }

        /// <summary>
        /// Groups result records by element Guid and keeps only those whose LoadCaseId equals the
        /// given case. Records keep their input order within each group, which later serves as the
        /// order of positions along a member. An empty input or no match gives an empty dictionary.
        /// </summary>
        private Dictionary<string, IList<T>> resultsToDictionary<T>(IList<T> resList, int loadCase) where T : Results
        {
            Dictionary<string, IList<T>> results = new Dictionary<string, IList<T>>();

            foreach (T res in resList)
            {
                if (res.LoadCaseId == loadCase)
                {
                    IList<T> resultsOfGuid = null;
                    if (!results.TryGetValue(res.Guid, out resultsOfGuid))
                    {
                        resultsOfGuid = new List<T>();
                        results.Add(res.Guid, resultsOfGuid);
                    }

                    resultsOfGuid.Add(res);
                }
            }

            return results;
        }
        /// <summary>
        /// Same grouping as resultsToDictionary, but it filters reinforcement records by their
        /// DesignCase id.
        /// </summary>
        private Dictionary<string, IList<T>> reinforcementsToDictionary<T>(IList<T> resList, int designCase)
            where T : Reinforcement
        {
            Dictionary<string, IList<T>> results = new Dictionary<string, IList<T>>();

            foreach (T res in resList)
            {
                if (res.DesignCase == designCase)
                {
                    IList<T> resultsOfGuid = null;
                    if (!results.TryGetValue(res.Guid, out resultsOfGuid))
                    {
                        resultsOfGuid = new List<T>();
                        results.Add(res.Guid, resultsOfGuid);
                    }

                    resultsOfGuid.Add(res);
                }
            }

            return results;
        }

        /// <summary>
        /// Builds the FE mesh for every structural area that maps to a Revit element with a
        /// referenceable face. If several infos share a Guid, only the first is used. Cut-line
        /// positions are gathered per area and then post-processed once for all areas.
        /// </summary>
        private void createMeshResults(IList<StructuralArea> info, MeshResults meshResults)
        {
            Dictionary<string, StructuralArea> areaRef2StructAreaMap = new Dictionary<string, StructuralArea>();

            foreach (StructuralArea element in info)
            {
                if (!areaRef2StructAreaMap.ContainsKey(element.Guid))
                {
                    areaRef2StructAreaMap.Add(element.Guid, element);
                }
            }

            foreach (string areaRef in areaRef2StructAreaMap.Keys)
            {
                // Elements that no longer exist or have no usable face are skipped without a
                // message.
                Element newElement = Doc.GetElement(areaRef);
                Face newFace = ResultsHelper.GetFace(newElement);

                if (newFace != null && newFace.Reference != null)
                {
                    StructuralArea areaInfo = areaRef2StructAreaMap[areaRef];

                    createFeMesh(areaInfo, newFace, meshResults);
                    createCutLinePositions(areaInfo, newFace);
                }
            }

            postProcessCutlinesPositions();
        }

        /// <summary>
        /// Converts area results of one case into face results per element. Walls get the wall
        /// category and all other elements the slab category. Each area's values are also fed into
        /// the cut-line accumulator, and that accumulator is post-processed once at the end.
        /// </summary>
        private void createAreaResults(IList<AreaResults> list, CaseResults lcRes, ResultType resultType)
        {
            Dictionary<string, IList<AreaResults>> areaRef2ResultsMap = resultsToDictionary(list, lcRes.CaseId);

            foreach (string areaRef in areaRef2ResultsMap.Keys)
            {
                Element newElement = Doc.GetElement(areaRef);
                Face newFace = ResultsHelper.GetFace(newElement);

                if (newFace != null && newFace.Reference != null)
                {
                    IList<AreaResults> areaRes = areaRef2ResultsMap[areaRef];
                    CategoryType categoryType = CategoryType.slab;

                    if (newElement is Wall)
                    {
                        categoryType = CategoryType.wall;
                    }

                    createAreaResult(areaRes, areaRef, newFace, resultType, lcRes, categoryType);
                    processCutLineResult(areaRes, areaRef);
                }
            }

            // process accumulated cl results to not read the same mesh triangle multiple times
            postProcessCutLineResults();
        }

        /// <summary>
        /// Turns member results into a line result along the element's analytical curve. The Xi
        /// values give the positions, and N, My, Mz, Vy and Vz give the values, each drawn in a
        /// direction from the local coordinate system. beamResults picks the beam or column scale
        /// types and category. Elements without an analytical curve, or with no domain points, are
        /// skipped.
        /// </summary>
        private void createLineResults<T>(IList<T> list, CaseResults lcRes, ResultType resultType, bool beamResults)
            where T : MemberResults
        {
            Dictionary<string, IList<T>> memberRef2ResultsMap = resultsToDictionary(list, lcRes.CaseId);

            foreach (string memberRef in memberRef2ResultsMap.Keys)
            {
                Element newElement = Doc.GetElement(memberRef);

                if (newElement != null)
                {
                    Curve newCurve = null;
                    Reference newCurveReference = null;
                    AnalyticalModel newAnalyticalModel = newElement.GetAnalyticalModel();

                    if (ResultsHelper.GetCurveWithReference(newAnalyticalModel, out newCurve, out newCurveReference))
                    {
                        IList<T> memberResList = memberRef2ResultsMap[memberRef];

                        // These sequences are deferred LINQ queries over the same list, so they
                        // stay aligned index by index with the Xi positions.
                        IEnumerable<double> xiValues = memberResList.Select(e => e.Xi);
                        IEnumerable<double> NValues = memberResList.Select(e => e.N);
                        IEnumerable<double> MyValues = memberResList.Select(e => e.My);
                        IEnumerable<double> MzValues = memberResList.Select(e => e.Mz);
                        IEnumerable<double> VyValues = memberResList.Select(e => e.Vy);
                        IEnumerable<double> VzValues = memberResList.Select(e => e.Vz);

                        Autodesk.Revit.DB.Transform localTransform = newAnalyticalModel.GetLocalCoordinateSystem();

                        //local draw in z, for N as well and then transformed with basis vectors
                        FieldDomainPoints newFilterDomainPoints = getFieldDomainPoints(newCurve, xiValues);

                        // A null domain-point set means no points could be placed on the curve,
                        // and then nothing is added for this member.
                        if (newFilterDomainPoints != null)
                        {
                            ElementResultLine newLine = new ElementResultLine(newCurve);

                            newLine.SetDomainPoints(newFilterDomainPoints);
                            newLine.SetValues(DisplayValue.member_N,
                                getFieldValues(NValues, true, getDirMember(DisplayValue.member_N, localTransform),
                                    beamResults ? ScaleType.beam_N : ScaleType.column_N, lcRes));
                            newLine.SetValues(DisplayValue.member_MY,
                                getFieldValues(MyValues, true, getDirMember(DisplayValue.member_MY, localTransform),
                                    beamResults ? ScaleType.beam_MY : ScaleType.column_MY, lcRes));
                            newLine.SetValues(DisplayValue.member_MZ,
                                getFieldValues(MzValues, true, getDirMember(DisplayValue.member_MZ, localTransform),
                                    beamResults ? ScaleType.beam_MZ : ScaleType.column_MZ, lcRes));
                            newLine.SetValues(DisplayValue.member_VY,
                                getFieldValues(VyValues, true, getDirMember(DisplayValue.member_VY, localTransform),
                                    beamResults ? ScaleType.beam_VY : ScaleType.column_VY, lcRes));
                            newLine.SetValues(DisplayValue.member_VZ,
                                getFieldValues(VzValues, true, getDirMember(DisplayValue.member_VZ, localTransform),
                                    beamResults ? ScaleType.beam_VZ : ScaleType.column_VZ, lcRes));

                            // smoothed bending moments
                            List<double> pos_MYsmoothed, MYsmoothed, pos_MZsmoothed, MZsmoothed;
                            // My is smoothed together with Vz and Mz together with Vy. Each call
                            // returns its own position list, so the smoothed values get separate
                            // domain points below.
                            ElementResultLine.SmootheBendingMoments(xiValues.ToList(), MyValues.ToList(), VzValues.ToList(),
                                out pos_MYsmoothed, out MYsmoothed);
                            ElementResultLine.SmootheBendingMoments(xiValues.ToList(), MzValues.ToList(), VyValues.ToList(),
                                out pos_MZsmoothed, out MZsmoothed);
                            newLine.SetSmoothedDomainPoints(DisplayValue.member_MY,
                                getFieldDomainPoints(newCurve, pos_MYsmoothed));
                            newLine.SetSmoothedValues(DisplayValue.member_MY,
                                getFieldValues(MYsmoothed, true,
                                    getDirMember(DisplayValue.member_MY, localTransform),
                                    beamResults ? ScaleType.beam_MY : ScaleType.column_MY, lcRes));

                            newLine.SetSmoothedDomainPoints(DisplayValue.member_MZ,
                                getFieldDomainPoints(newCurve, pos_MZsmoothed));
                            newLine.SetSmoothedValues(DisplayValue.member_MZ,
                                getFieldValues(MZsmoothed, true,
                                    getDirMember(DisplayValue.member_MZ, localTransform),
                                    beamResults ? ScaleType.beam_MZ : ScaleType.column_MZ, lcRes));

                            // Member results are always added as scalar displays; the direction
                            // passed to getFieldValues only sets where they are drawn.
                            lcRes.AddElementResult(memberRef, beamResults ? CategoryType.beam : CategoryType.column,
                                resultType,
                                DisplayType.scalar, newLine);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts support forces into point, line or area results per supporting element. vector
        /// chooses between combined vector displays (P and M plus one component each) and scalar
        /// component displays along a line. The kind of result is chosen from the record type of
        /// the element's first record and the record count.
        /// </summary>
        private void createSupportResults(IList<SupportForce> list, bool vector, CaseResults lcRes,
            ResultType resultType)
        {
            Dictionary<string, IList<SupportForce>> memberRef2ResultsMap = resultsToDictionary(list, lcRes.CaseId);

            foreach (string elementRef in memberRef2ResultsMap.Keys)
            {
                IList<SupportForce> memberResList = memberRef2ResultsMap[elementRef];
                Element newElement = Doc.GetElement(elementRef);

                if (newElement != null)
                {
                    ElementResult newElementResult = null;

                    // A point result needs the vector flag and exactly one SupportPointForces
                    // record. Several point records for one element fall through to the other
                    // branches and may end up with no result.
                    if (vector && memberResList.Count == 1 &&
                        memberResList.First() is SupportPointForces) // point support
                    {
                        XYZ position = null;
                        if (newElement is BoundaryConditions)
                        {
                            BoundaryConditions support = newElement as BoundaryConditions;
                            position = support.Point;
                        }
                        else if (newElement is FamilyInstance)
                        {
                            FamilyInstance supportFam = newElement as FamilyInstance;
                            // For a beam or column instance, the higher end of its analytical
                            // curve is used. For example, ends at Z = 0 and Z = 3 give the end at
                            // Z = 3; on equal heights the second end is taken.
                            if (supportFam.StructuralType == StructuralType.Beam ||
                                supportFam.StructuralType == StructuralType.Column)
                            {
                                Curve newCurve;
                                Reference newCurveReference;

                                if (ResultsHelper.GetCurveWithReference(supportFam.GetAnalyticalModel(), out newCurve,
                                    out newCurveReference))
                                {
                                    XYZ pt1 = newCurve.GetEndPoint(0);
                                    XYZ pt2 = newCurve.GetEndPoint(1);
                                    position = pt1.Z > pt2.Z ? pt1 : pt2;
                                }
                            }
                        }

                        if (position != null)
                        {
                            FieldDomainPoints newFilterDomainPoints = getFieldDomainPoints(position);

                            if (newFilterDomainPoints != null)
                            {
                                newElementResult = new ElementResultPoint(position);
                                newElementResult.SetDomainPoints(newFilterDomainPoints);
                            }
                        }
                    }
                    else if (memberResList.Count > 0 &&
                             memberResList.First() is
                                 SupportLineForces) // line support
                    {
                        // The support curve comes from the boundary condition itself or, for a
                        // wall, from the wall's analytical raw curves.
                        Curve newCurve = null;

                        if (newElement is BoundaryConditions)
                        {
                            BoundaryConditions support = newElement as BoundaryConditions;
                            newCurve = support.GetCurve();
                        }
                        else if (newElement is Wall)
                        {
                            Wall supportWall = newElement as Wall;
                            AnalyticalModel wallAnalMod = supportWall.GetAnalyticalModel();

                            if (wallAnalMod != null)
                            {
                                IList<Curve> c = wallAnalMod.GetCurves(AnalyticalCurveType.RawCurves);
                                XYZ pt = null;

                                foreach (Curve o in c)
                                {
                                    // The curve is evaluated at normalized parameter 0.5, so the
                                    // raw curve with the highest midpoint, usually the top edge,
                                    // is chosen.
                                    var center = o.Evaluate(0.5, true);
                                    if (pt == null || center.Z > pt.Z)
                                    {
                                        pt = center;
                                        newCurve = o;
                                    }
                                }
                            }
                        }

                        if (newCurve != null)
                        {
                            SupportLineForces start = memberResList.First() as SupportLineForces;

                            // Checks the curve direction: the curve point at the first record's xi
                            // is compared with that record's own position, converted from meters
                            // to feet.
                            var test1 = newCurve.Evaluate(start.xi, true);
                            var test2 = ResultsHelper.M2Feet(
                                ResultsHelper.ToRvtPoint(((SupportForce)start).Position));
                            // More than 0.001 feet apart means the curve runs opposite to the
                            // records. Each xi is mirrored (0.2 becomes 0.8), which changes the
                            // record objects themselves, and the list is reversed so the positions
                            // ascend again.
                            if (test1.DistanceTo(test2) > 0.001)
                            {
                                foreach (SupportForce support in memberResList)
                                {
                                    SupportLineForces s = support as SupportLineForces;
                                    s.xi = 1 - s.xi;
                                }

                                memberResList = memberResList.Reverse().ToList();
                            }

                            IEnumerable<double> xiValues = memberResList.Select(e => (e as SupportLineForces).xi);

                            FieldDomainPoints newFilterDomainPoints = getFieldDomainPoints(newCurve, xiValues);

                            if (newFilterDomainPoints != null)
                            {
                                // local draw
                                newElementResult = new ElementResultLine(newCurve);
                                newElementResult.SetDomainPoints(newFilterDomainPoints);
                            }
                        }
                    }
                    else if (vector && memberResList.Count > 0 &&
                             memberResList.First() is SupportAreaForces) // area support
                    {
                        Face newFace = ResultsHelper.GetFace(newElement);

                        if (newFace != null)
                        {
                            // Area support positions are converted from meters to feet and
                            // projected onto the element's face as domain points.
                            List<Autodesk.Revit.DB.XYZ> revitPoints = new List<Autodesk.Revit.DB.XYZ>();
                            foreach (SupportForce support in memberResList)
                            {
                                BrareRio.Analysis.Data.Point p = (support as SupportAreaForces).Position;
                                revitPoints.Add(ResultsHelper.M2Feet(ResultsHelper.ToRvtPoint(p)));
                            }

                            FieldDomainPoints newFilterDomainPoints = getFieldDomainPoints(newFace, revitPoints);

                            if (newFilterDomainPoints != null)
                            {
                                newElementResult = new ElementResultArea(newFace);
                                newElementResult.SetDomainPoints(newFilterDomainPoints);
                            }
                            
                        }
                    }

                    // The value lists are built in the same record order as the domain points,
                    // including after a reversal in the line branch.
                    if (newElementResult != null)
                    {
                        // setting values
                        List<double> PXValues = memberResList.Select(e => e.PX).ToList();
                        List<double> PYValues = memberResList.Select(e => e.PY).ToList();
                        List<double> PZValues = memberResList.Select(e => e.PZ).ToList();
                        List<double> MXValues = memberResList.Select(e => e.MX).ToList();
                        List<double> MYValues = memberResList.Select(e => e.MY).ToList();
                        List<double> MZValues = memberResList.Select(e => e.MZ).ToList();

                        if (!vector) //support line
                        {
                            if (newElementResult is ElementResultLine)
                            {
                                // The tangent at the start of the curve (normalized parameter 0)
                                // is the reference direction that getDirSupport uses for every
                                // component along the line.
                                XYZ vec = (newElementResult as ElementResultLine).Crv.ComputeDerivatives(0.0, true)
                                    .BasisX;
                                newElementResult.SetValues(DisplayValue.support_PX, getFieldValues(PXValues, true,
                                    getDirSupport(DisplayValue.support_PX, vec),
                                    ScaleType.support_P_Distributed, lcRes));
                                newElementResult.SetValues(DisplayValue.support_PY, getFieldValues(PYValues, true,
                                    getDirSupport(DisplayValue.support_PY, vec),
                                    ScaleType.support_P_Distributed, lcRes));
                                newElementResult.SetValues(DisplayValue.support_PZ, getFieldValues(PZValues, true,
                                    getDirSupport(DisplayValue.support_PZ, vec),
                                    ScaleType.support_P_Distributed, lcRes));
                                newElementResult.SetValues(DisplayValue.support_MX, getFieldValues(MXValues, true,
                                    getDirSupport(DisplayValue.support_MX, vec), ScaleType.support_M_Distributed, lcRes));
                                newElementResult.SetValues(DisplayValue.support_MY, getFieldValues(MYValues, true,
                                    getDirSupport(DisplayValue.support_MY, vec), ScaleType.support_M_Distributed, lcRes));
                                newElementResult.SetValues(DisplayValue.support_MZ, getFieldValues(MZValues, true,
                                    getDirSupport(DisplayValue.support_MZ, vec), ScaleType.support_M_Distributed, lcRes));

                                // The result is added only when the element result is a line;
                                // other kinds built in the scalar path are dropped.
                                lcRes.AddElementResult(elementRef, CategoryType.support, resultType, DisplayType.scalar,
                                    newElementResult);
                            }
                        }
                        else
                        {
                            // calcVectorArraySupport gets all three component lists for the
                            // combined P and M vectors, and only one list with nulls for the
                            // others to build each single-component vector.
                            newElementResult.SetValues(DisplayValue.support_P,
                                getFieldValues(calcVectorArraySupport(PXValues, PYValues, PZValues), true,
                                    ScaleType.support_P_Nodal, lcRes));
                            newElementResult.SetValues(DisplayValue.support_M,
                                getFieldValues(calcVectorArraySupport(MXValues, MYValues, MZValues), true,
                                    ScaleType.support_M_Nodal, lcRes));
                            newElementResult.SetValues(DisplayValue.support_PX,
                                getFieldValues(calcVectorArraySupport(PXValues, null, null), true,
                                    ScaleType.support_P_Nodal, lcRes));
                            newElementResult.SetValues(DisplayValue.support_PY,
                                getFieldValues(calcVectorArraySupport(null, PYValues, null), true,
                                    ScaleType.support_P_Nodal, lcRes));
                            newElementResult.SetValues(DisplayValue.support_PZ,
                                getFieldValues(calcVectorArraySupport(null, null, PZValues), true,
                                    ScaleType.support_P_Nodal, lcRes));
                            newElementResult.SetValues(DisplayValue.support_MX,
                                getFieldValues(calcVectorArraySupport(MXValues, null, null), true,
                                    ScaleType.support_M_Nodal, lcRes));
                            newElementResult.SetValues(DisplayValue.support_MY,
                                getFieldValues(calcVectorArraySupport(null, MYValues, null), true,
                                    ScaleType.support_M_Nodal, lcRes));
                            newElementResult.SetValues(DisplayValue.support_MZ,
                                getFieldValues(calcVectorArraySupport(null, null, MZValues), true,
                                    ScaleType.support_M_Nodal, lcRes));

                            lcRes.AddElementResult(elementRef, CategoryType.support, resultType, DisplayType.vector,
                                newElementResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws design-element reinforcement along a member's analytical curve. As2 is used as the
        /// upper and As1 as the lower longitudinal steel, next to stirrup and flange shear steel.
        /// The upper and stirrup values are drawn along vecZ and the others along vecY, both
        /// derived from the local Z axis by getDirNormal.
        /// </summary>
        private void createDesignElementReinforcementResults(List<DesignElementReinforcement> list,
            CaseResults dcRes,
            ResultType resultType)
        {
            Dictionary<string, IList<DesignElementReinforcement>> memberRef2ResultsMap =
                reinforcementsToDictionary(list, dcRes.CaseId);

            foreach (string memberRef in memberRef2ResultsMap.Keys)
            {
                Element newElement = Doc.GetElement(memberRef);

                if (newElement != null)
                {
                    AnalyticalModel newAnalyticalModel = newElement.GetAnalyticalModel();
                    Curve newCurve = null;
                    Reference newCurveReference = null;

                    if (ResultsHelper.GetCurveWithReference(newAnalyticalModel, out newCurve, out newCurveReference))
                    {
                        IList<DesignElementReinforcement> memberResList = memberRef2ResultsMap[memberRef];

                        IEnumerable<double> xiValues = memberResList.Select(e => e.Xi);
                        IEnumerable<double> LongitudinalAs2 = memberResList.Select(e => e.LongitudinalAs2);
                        IEnumerable<double> LongitudinalAs1 = memberResList.Select(e => e.LongitudinalAs1);
                        IEnumerable<double> TransverseStirrupAsw = memberResList.Select(e => e.TransverseStirrupAsw);
                        IEnumerable<double> TransverseStirrupFlange = memberResList.Select(e => e.TransverseStirrupFlange);

                        Autodesk.Revit.DB.Transform localTransform = newAnalyticalModel.GetLocalCoordinateSystem();
                        // vecZ and vecY are derived only from the local Z axis. They place the
                        // upper and lower values on different sides of the curve.
                        getDirNormal(localTransform.BasisZ, out XYZ vecZ, out XYZ vecY);

                        FieldDomainPoints newFilterDomainPoints = getFieldDomainPoints(newCurve, xiValues);

                        if (newFilterDomainPoints != null)
                        {
                            ElementResultLine newLine = new ElementResultLine(newCurve);

                            newLine.SetDomainPoints(newFilterDomainPoints);
                            newLine.SetValues(DisplayValue.reinforcement_beam_LongitudinalUpper,
                                getFieldValues(LongitudinalAs2, true, vecZ,
                                    ScaleType.reinforcement_beam_Longitudinal, dcRes));
                            newLine.SetValues(DisplayValue.reinforcement_beam_LongitudinalLower, getFieldValues(
                                LongitudinalAs1, true, vecY,
                                ScaleType.reinforcement_beam_Longitudinal, dcRes));
                            newLine.SetValues(DisplayValue.reinforcement_beam_Shear, getFieldValues(
                                TransverseStirrupAsw, true, vecZ,
                                ScaleType.reinforcement_beam_Shear, dcRes));
                            newLine.SetValues(DisplayValue.reinforcement_beam_ShearFlange, getFieldValues(
                                TransverseStirrupFlange, true, vecY,
                                ScaleType.reinforcement_beam_Shear, dcRes));

                            dcRes.AddElementResult(memberRef, CategoryType.reinforcement_beam, resultType,
                                DisplayType.scalar,
                                newLine);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Like the design-element version, but with beam reinforcement records. It adds lateral
        /// longitudinal steel drawn along vecZ. Upper, lateral and stirrup values share vecZ; lower
        /// and flange values use vecY.
        /// </summary>
        private void createBeamReinforcementResults(List<BeamReinforcement> list, CaseResults dcRes,
            ResultType resultType)
        {
            Dictionary<string, IList<BeamReinforcement>> memberRef2ResultsMap =
                reinforcementsToDictionary(list, dcRes.CaseId);

            foreach (string memberRef in memberRef2ResultsMap.Keys)
            {
                Element newElement = Doc.GetElement(memberRef);

                if (newElement != null)
                {
                    AnalyticalModel newAnalyticalModel = newElement.GetAnalyticalModel();
                    Curve newCurve = null;
                    Reference newCurveReference = null;

                    if (ResultsHelper.GetCurveWithReference(newAnalyticalModel, out newCurve, out newCurveReference))
                    {
                        IList<BeamReinforcement> memberResList = memberRef2ResultsMap[memberRef];

                        IEnumerable<double> xiValues = memberResList.Select(e => e.Xi);
                        IEnumerable<double> LongitudinalUpperAs = memberResList.Select(e => e.LongitudinalUpperAs);
                        IEnumerable<double> LongitudinalLowerAs = memberResList.Select(e => e.LongitudinalLowerAs);
                        IEnumerable<double> LongitudinalLateralAs = memberResList.Select(e => e.LongitudinalLateralAs);
                        IEnumerable<double> TransverseStirrupAsw = memberResList.Select(e => e.TransverseStirrupAsw);
                        IEnumerable<double> TransverseStirrupFlange = memberResList.Select(e => e.TransverseStirrupFlange);

                        Autodesk.Revit.DB.Transform localTransform = newAnalyticalModel.GetLocalCoordinateSystem();
                        getDirNormal(localTransform.BasisZ, out XYZ vecZ, out XYZ vecY);

                        FieldDomainPoints newFilterDomainPoints = getFieldDomainPoints(newCurve, xiValues);

                        if (newFilterDomainPoints != null)
                        {
                            ElementResultLine newLine = new ElementResultLine(newCurve);

                            newLine.SetDomainPoints(newFilterDomainPoints);
                            newLine.SetValues(DisplayValue.reinforcement_beam_LongitudinalUpper,
                                getFieldValues(LongitudinalUpperAs, true, vecZ,
                                    ScaleType.reinforcement_beam_Longitudinal, dcRes));
                            newLine.SetValues(DisplayValue.reinforcement_beam_LongitudinalLower, getFieldValues(
                                LongitudinalLowerAs, true, vecY,
                                ScaleType.reinforcement_beam_Longitudinal, dcRes));
                            newLine.SetValues(DisplayValue.reinforcement_beam_LongitudinalLateral, getFieldValues(
                                LongitudinalLateralAs, true, vecZ,
                                ScaleType.reinforcement_beam_Longitudinal, dcRes));
                            newLine.SetValues(DisplayValue.reinforcement_beam_Shear, getFieldValues(
                                TransverseStirrupAsw, true, vecZ,
                                ScaleType.reinforcement_beam_Shear, dcRes));
                            newLine.SetValues(DisplayValue.reinforcement_beam_ShearFlange, getFieldValues(
                                TransverseStirrupFlange, true, vecY,
                                ScaleType.reinforcement_beam_Shear, dcRes));
                            dcRes.AddElementResult(memberRef, CategoryType.reinforcement_beam, resultType,
                                DisplayType.scalar,
                                newLine);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws column reinforcement along the analytical curve. Longitudinal, constructive and
        /// shear steel are all drawn along the local Z axis. Constructive steel shares the
        /// longitudinal scale, and shear steel has its own scale.
        /// </summary>
        private void createColumnReinforcementResults(List<ColumnReinforcement> list, CaseResults dcRes,
            ResultType resultType)
        {
            Dictionary<string, IList<ColumnReinforcement>> memberRef2ResultsMap =
                reinforcementsToDictionary(list, dcRes.CaseId);

            foreach (string memberRef in memberRef2ResultsMap.Keys)
            {
                Element newElement = Doc.GetElement(memberRef);

                if (newElement != null)
                {
                    AnalyticalModel newAnalyticalModel = newElement.GetAnalyticalModel();
                    Curve newCurve = null;
                    Reference newCurveReference = null;

                    if (ResultsHelper.GetCurveWithReference(newAnalyticalModel, out newCurve, out newCurveReference))
                    {
                        IList<ColumnReinforcement> memberResList = memberRef2ResultsMap[memberRef];

                        IEnumerable<double> xiValues = memberResList.Select(e => e.Xi);
                        IEnumerable<double> LongitudinalAs = memberResList.Select(e => e.LongitudinalAs);
                        IEnumerable<double> ConstructiveAs = memberResList.Select(e => e.ConstructiveAs);
                        IEnumerable<double> ShearReinforcement = memberResList.Select(e => e.ShearReinforcement);

                        Autodesk.Revit.DB.Transform localTransform = newAnalyticalModel.GetLocalCoordinateSystem();

                        FieldDomainPoints newFilterDomainPoints = getFieldDomainPoints(newCurve, xiValues);

                        if (newFilterDomainPoints != null)
                        {
                            ElementResultLine newLine = new ElementResultLine(newCurve);

                            newLine.SetDomainPoints(newFilterDomainPoints);
                            newLine.SetValues(DisplayValue.reinforcement_column_Longitudinal,
                                getFieldValues(LongitudinalAs, true, localTransform.BasisZ,
                                    ScaleType.reinforcement_column_Longitudinal, dcRes));
                            newLine.SetValues(DisplayValue.reinforcement_column_Constructive,
                                getFieldValues(ConstructiveAs, true, localTransform.BasisZ,
                                    ScaleType.reinforcement_column_Longitudinal, dcRes));
                            newLine.SetValues(DisplayValue.reinforcement_column_Shear,
                                getFieldValues(ShearReinforcement, true, localTransform.BasisZ,
                                    ScaleType.reinforcement_column_Shear, dcRes));

                            dcRes.AddElementResult(memberRef, CategoryType.reinforcement_column, resultType,
                                DisplayType.scalar, newLine);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Area counterpart for design cases. Reinforcement is grouped by element, added as a slab
        /// or wall reinforcement face result, and fed into the reinforcement cut-line accumulator,
        /// which is post-processed once after all elements.
        /// </summary>
        private void createAreaReinforcementResults(IList<AreaReinforcement> list, CaseResults lcRes,
            ResultType resultType)
        {
            Dictionary<string, IList<AreaReinforcement>> areaRef2ResultsMap = reinforcementsToDictionary(list, lcRes.CaseId);

            foreach (string areaRef in areaRef2ResultsMap.Keys)
            {
                Element newElement = Doc.GetElement(areaRef);
                // Elements without a face, or with a face that has no reference, are skipped, as
                // in createAreaResults.
                Face newFace = ResultsHelper.GetFace(newElement);

                if (newFace != null && newFace.Reference != null)
                {
                    IList<AreaReinforcement> areaRes = areaRef2ResultsMap[areaRef];
                    CategoryType categoryType = CategoryType.reinforcement_slab;

                    if (newElement is Wall)
                    {
                        categoryType = CategoryType.reinforcement_wall;
                    }

                    createAreaReinforcementResult(areaRes, areaRef, newFace, lcRes, resultType, categoryType);
                    processCutLineReinforcementResult(areaRes, areaRef);
                }
            }

            // process accumulated cl results to not read the same mesh triangle multiple times
            postProcessCutLineReinforcementResults();
        }
    }
}
