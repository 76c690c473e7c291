/*
 * Loads structural analysis results from Revit result packages that belong to one group and turns
 * them into mesh and per-case display results. The constructor sorts the group's packages into one
 * mesh package, one static load package and a map of design case ids to reinforcement packages.
 * UpdateCases lists load cases from the static package, and CheckSourceForChanges checks that
 * every registered package still exists before queueing mesh, load case and design case reads with
 * ResultsProvider. ReadResults blocks on an AutoResetEvent while readResultsMainThread runs
 * through the application's Revit-context callback, dispatches by result type and signals the
 * event when done. The reader methods query graphs filtered by element ids, group them per element
 * and build MeshResults or CaseResults, cached in base-class fields so that each case is read at
 * most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ResultsBuilder;
using Autodesk.Revit.DB.ResultsBuilder.Storage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Data.Info;
using BrareRio.Analysis.Texts;
using System.Windows;
using BrareRio.Analysis.Data;
using AreaReinforcement = BrareRio.Analysis.Data.AreaReinforcement;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Result source backed by ResultsBuilder packages (ResultSource.ResultPackage). The base class
    /// supplies the caches used here (_loadCases, _results, _reinforcement_results, _mesh_results),
    /// the cut-line state and the result builders such as getFieldValues and createAreaResult.
    /// </summary>
    public class ResultPackageResults : SourceResults
    {
        /// <summary>
        /// Package name shared by every package of this group; the constructor selects packages by
        /// it, and it is the key passed to the reading queue.
        /// </summary>
        public string GroupGuid { get; }
        /// <summary>
        /// ModelName of the first package in the group, or an empty string when the group has none;
        /// it only appears in the progress text.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Each registered reinforcement package counts as one design case, so this equals the size
        /// of the design case map.
        /// </summary>
        protected override int DesigncaseCount => _guidResPackReinforcement.Count;

        /// <summary>
        /// Guid.Empty means no mesh package was found; otherwise it holds the first package of the
        /// group that decoded as a mesh.
        /// </summary>
        private Guid _guidResPackMesh { get; }
        private Guid _guidResPackStatic { get; }
        /// <summary>
        /// Maps design case id to (package GUID, display name). Decoded reinforcement packages use
        /// their decoded id, and packages with no decodable info get the smallest free positive id.
        /// </summary>
        private Dictionary<int, (Guid, string)> _guidResPackReinforcement { get; } = new Dictionary<int, (Guid, string)>();

        /// <summary>
        /// Created unsignaled. ReadResults waits on it and readResultsMainThread sets it, so one
        /// call blocks until its own read has finished.
        /// </summary>
        private AutoResetEvent _autoResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Sorts every package of the group by kind once. Later calls only look up packages by the
        /// stored GUIDs, so packages added to the document afterwards are not picked up by this
        /// instance.
        /// </summary>
        public ResultPackageResults(Document doc, string groupGuid) : base(doc, ResultSource.ResultPackage)
        {
            GroupGuid = groupGuid;

            // Packages are matched by exact Name equality with the group id, so packages with any
            // other name are ignored.
            var ra = ResultsAccess.CreateResultsAccess(doc);
            var resPacks = ra.ResultsPackages.Where(p => p.Name == groupGuid);         

            // An empty group leaves Name as "" and all GUIDs empty, so HasMeshResult is false and
            // there are no design cases.
            Name = resPacks.Any() ? resPacks.First().ModelName : "";

            foreach (var p in resPacks)
            {
                // Decodes the package's AnalysisInfo into a package kind, plus a case id and a
                // name that only reinforcement packages use.
                var type = ResultsImporter.DecodeAnalysisInfo(p.AnalysisInfo, out var
                    id, out var name);

                // When the info cannot be decoded, the built-in ResultsPackageType is used
                // instead. Only static-load and design-reinforcement packages are kept in that
                // case; other kinds are dropped.
                if (type == ResultPackageType.Unknown)
                {
                    // The first static package wins, whether decoded or not; later static packages
                    // of the group are ignored.
                    if (   p.ResultsPackageType == ResultsPackageTypes.AnalysisStaticLoadResults
                        && _guidResPackStatic == Guid.Empty)
                    {
                        _guidResPackStatic = p.GUID;
                    }
                    else if (p.ResultsPackageType == ResultsPackageTypes.DesignReinforcementResults)
                    {
                        // Picks the lowest unused id starting at 1. With ids 1 and 2 already
                        // taken, c ends at 3. A decoded reinforcement package that comes later
                        // with id 3 is then skipped by the ContainsKey check below.
                        var c = 1;
                        while (_guidResPackReinforcement.ContainsKey(c))
                            c++;
                        // Undecodable packages all share the same fixed display name and differ
                        // only by their assigned id.
                        _guidResPackReinforcement.Add(c, (p.GUID, "Unknown Designcase"));
                    }
                }
                else if (type == ResultPackageType.Mesh
                         && _guidResPackMesh == Guid.Empty)
                {
                    _guidResPackMesh = p.GUID;
                }
                else if (type == ResultPackageType.Static
                         && _guidResPackStatic == Guid.Empty)
                {
                    _guidResPackStatic = p.GUID;
                }
                else if (type == ResultPackageType.Reinforcement
                         && !_guidResPackReinforcement.ContainsKey(id))
                {
                    _guidResPackReinforcement.Add(id, (p.GUID, name));
                }
            }
        }

        /// <summary>
        /// Reports only that a mesh package was registered, not that its mesh has been read or
        /// still exists in the document.
        /// </summary>
        public override bool HasMeshResult()
        {
            return _guidResPackMesh != Guid.Empty;
        }

        /// <summary>
        /// Load case ids come from _loadCases, which is only filled by UpdateCases. Design case ids
        /// come from the package map built in the constructor. Any other case type is reported as
        /// absent.
        /// </summary>
        public override bool HasCaseResult(CaseType type, int caseId)
        {
            switch (type)
            {
                case CaseType.Loadcase:
                    return _loadCases.ContainsKey(caseId);
                case CaseType.Designcase:
                    return _guidResPackReinforcement.ContainsKey(caseId);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns a fresh id-to-name dictionary so callers cannot change the internal package map.
        /// </summary>
        public override Dictionary<int, String> GetDesigncases()
        {
            var ret = new Dictionary<int, string>();
            foreach (var c in _guidResPackReinforcement)
            {
                ret.Add(c.Key, c.Value.Item2);
            }

            return ret;
        }

        /// <summary>
        /// Rebuilds the load case list from the static package. The list is cleared first, so after
        /// a failure it stays empty. Without a static package the result is success with no load
        /// cases.
        /// </summary>
        public override bool UpdateCases()
        {
            _loadCases.Clear();

            var success = true;

            try
            {
                // A new ResultsAccess is created on every call rather than kept from the
                // constructor.
                var ra = ResultsAccess.CreateResultsAccess(Doc);
                if (_guidResPackStatic != Guid.Empty)
                {
                    var resPack = ra.GetResultsPackage(_guidResPackStatic); 
                    // A missing static package counts as a failure and makes the source
                    // unreadable.
                    if (resPack == null)
                    {
                        success = false;
                    }
                    else
                    {
                        foreach (var o in resPack.LoadCaseIds)
                        {
                            // Skips ids that do not resolve to a structural LoadCase element and
                            // any load case Number already listed. Entries are keyed by the load
                            // case Number, not by the ElementId, and that Number is the caseId
                            // used everywhere else.
                            if (!(Doc.GetElement(o) is Autodesk.Revit.DB.Structure.LoadCase lc) || _loadCases.ContainsKey(lc.Number)) continue;
                            var loadCase = new Data.Info.LoadCase {Id = lc.Number, Name = lc.Name};
                            _loadCases.Add(lc.Number, loadCase);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception from the results API also marks the source as not readable; the
                // exception itself is discarded.
                success = false;
            }

            // IsReadable always matches the return value, so callers can use either.
            IsReadable = success;

            return success;
        }

        /// <summary>
        /// Packs every argument into one tuple because the callback takes a single object. The
        /// event is reset before the work is queued so that a leftover signal cannot release the
        /// wait early. WaitOne then blocks until readResultsMainThread reaches Set. The method
        /// returns true in every case; failures only show up as missing cached results.
        /// </summary>
        public override bool ReadResults(GlobalResultType type, int caseId, IProgress<int> progressPercentage, IProgress<string> progressInfo, int i, double di)
        {
            var dataPair =
                new Tuple<GlobalResultType, int, IProgress<int>, IProgress<string>, int, double>(type, caseId, progressPercentage, progressInfo, i, di);
            _autoResetEvent.Reset();

            // Hands the read to the application's Revit-context executor. The callback receives
            // the UIApplication and the tuple built above.
            BrareRio.Application.Instance.executeInRevitContext(readResultsMainThread, dataPair);

            _autoResetEvent.WaitOne();

            return true;
        }

        /// <summary>
        /// Runs the actual read for one queued item and releases the caller waiting in ReadResults.
        /// The tuple layout must match the one ReadResults builds, or the cast yields null.
        /// </summary>
        private void readResultsMainThread(UIApplication app, object data)
        {
            var dataPair = data as Tuple<GlobalResultType, int, IProgress<int>, IProgress<string>, int, double>;
            if (dataPair == null)
                return;

            var type = dataPair.Item1;
            var caseId = dataPair.Item2;
            var progressPercentage = dataPair.Item3;
            var progressInfo = dataPair.Item4;
            var i = dataPair.Item5;
            var di = dataPair.Item6;

            try
            {
                // Cut lines are collected once, the first time any result is read, before the mesh
                // or case readers need them.
                if (_cutLines == null)
                {
                    collectResultCutlines();
                }

                // Dispatches on the global result type to the one package that holds it. A design
                // case id that is not in the map reads nothing, but the caller is still released
                // below.
                var ra = ResultsAccess.CreateResultsAccess(Doc);
                if (type == GlobalResultType.Mesh)
                {
                    var resPack = ra.GetResultsPackage(_guidResPackMesh);
                    readMeshResults(resPack, progressPercentage, progressInfo, i, di);
                }
                else if (type == GlobalResultType.Loadcase)
                {
                    var resPack = ra.GetResultsPackage(_guidResPackStatic);
                    // The CaseType passed on decides which cache readResultsForCase fills and
                    // which reader it runs.
                    readResultsForCase(resPack, ResultsProvider.MapGlobalResultTypeToCaseType(type), caseId, progressPercentage, progressInfo, i, di);
                }
                else if (type == GlobalResultType.Designcase)
                {
                    if (_guidResPackReinforcement.ContainsKey(caseId))
                    {
                        var resPack = ra.GetResultsPackage(_guidResPackReinforcement[caseId].Item1);
                        readResultsForCase(resPack, ResultsProvider.MapGlobalResultTypeToCaseType(type), caseId, progressPercentage, progressInfo, i, di);
                    }
                }
            }
            catch (Exception e)
            {
                if(ResultsVisualiser.DEBUGMODE)
                    System.Windows.MessageBox.Show(e.InnerException + "\n" + e.Message + "\n" + e.StackTrace, "exception while processing queueItem resultPackResult");
            }

            // Set sits after the try/catch so the thread blocked in ReadResults is released
            // whether the read succeeded or threw.
            _autoResetEvent.Set();
        }

        /// <summary>
        /// casesChanged is set to false and never changed here. Nothing happens once all results
        /// are loaded. Otherwise every registered package must still exist; if any is missing the
        /// source becomes unreadable and nothing is queued. If all exist, the mesh read is queued
        /// with a priority and then every known load case and design case is queued.
        /// </summary>
        public override void CheckSourceForChanges(out bool casesChanged)
        {
            casesChanged = false;

            if(AllResultsLoaded)
                return;
            var ra = ResultsAccess.CreateResultsAccess(Doc);
            var success = true;
            // success starts true and is ANDed with each check, so a single missing package makes
            // it false. Unregistered kinds (Guid.Empty) are not checked.
            if (_guidResPackMesh != Guid.Empty)
                success &= ra.GetResultsPackage(_guidResPackMesh) != null;
            if (_guidResPackStatic != Guid.Empty)
                success &= ra.GetResultsPackage(_guidResPackStatic) != null;
            foreach (var c in _guidResPackReinforcement)
                success &= ra.GetResultsPackage(c.Value.Item1) != null;

            if (!success)
            {
                IsReadable = false;
                return;
            }

            if (_guidResPackMesh != Guid.Empty)
            {
                // The mesh is queued through the priority call while cases are queued through the
                // plain add. GroupGuid is already a string, so ToString returns the same value.
                ResultsProvider.Instance.ReadingQueueAddSetPrio(Doc, ResultSourceType, GroupGuid.ToString(), GlobalResultType.Mesh, 0, 1);
            }
            // Only load cases found by the last UpdateCases call are queued; if UpdateCases failed
            // or never ran, no load case reads are queued.
            foreach (var id in _loadCases.Keys)
            {
                ResultsProvider.Instance.ReadingQueueAdd(Doc, ResultSourceType, GroupGuid.ToString(), GlobalResultType.Loadcase, id);
            }

            foreach (var id in _guidResPackReinforcement.Keys)
            {
                ResultsProvider.Instance.ReadingQueueAdd(Doc, ResultSourceType, GroupGuid.ToString(), GlobalResultType.Designcase, id);
            }
        }

        /// <summary>
        /// Reads the mesh once: a cached _mesh_results makes later calls return at once.
        /// </summary>
        private void readMeshResults(ResultsPackage resultPackage, IProgress<int> progressPercentage, 
            IProgress<string> progressInfo, int i, double di)
        {
            if (_mesh_results != null)
                return;

            // Progress is i times the step di, as a percentage truncated to int. For example, i =
            // 3 and di = 0.125 give (int)37.5 = 37.
            var percentage = (int)(100.0 * (i * di));
            if (progressPercentage != null)
            {
                progressPercentage.Report(percentage);
            }

            // The doubled braces survive the first Format as a literal {0}, which the second
            // Format fills with Name. The first call fills in the localized reading, type and mesh
            // words.
            var infoString = string.Format("{0}: {{0}}, {1}: {2}",
                TextResources.Instance.GetString("STR_READING"),
                TextResources.Instance.GetString("STR_TYPE"),
                TextResources.Instance.GetString("STR_MESH"));
            var info = string.Format(infoString, Name);
            if (progressInfo != null)
            {
                progressInfo.Report(info);
            }

            // meshRes is cached even when getMeshResults throws, so a partly built mesh is kept
            // and the mesh is not read again.
            var meshRes = new MeshResults(this);
            try
            {
                getMeshResults(resultPackage, meshRes);
            }
            catch (Exception e)
            {
                if (ResultsVisualiser.DEBUGMODE)
                    System.Windows.MessageBox.Show(e.InnerException + "\n" + e.Message + "\n" + e.StackTrace, "exception while reading/processing mesh information");
            }

            _mesh_results = meshRes;
        }

        /// <summary>
        /// Queries the mesh of all floors and walls with no view filter. The category order
        /// (NodeId, then two sets of four quad categories) matters, because createMeshResults picks
        /// each element's graphs by position 0 to 8.
        /// </summary>
        private void getMeshResults(ResultsPackage resultPackage, MeshResults meshRes)
        {
            var byElementFilter = new List<ElementId>();
            byElementFilter.AddRange(GetIdsFromDocFloor());
            byElementFilter.AddRange(GetIdsFromDocWall());

            var categoryFilter = new List<string>();
            categoryFilter.Add("NodeId");
            categoryFilter.Add("Quad11");
            categoryFilter.Add("Quad21");
            categoryFilter.Add("Quad31");
            categoryFilter.Add("Quad41");
            categoryFilter.Add("Quad12");
            categoryFilter.Add("Quad22");
            categoryFilter.Add("Quad32");
            categoryFilter.Add("Quad42");


            // Category names are requested as surface graphs in SI units; the empty list means no
            // view filter is applied.
            var surfaceResults = resultPackage.GetSurfaceGraphs(byElementFilter, new List<ElementId>(), categoryFilter
                , new SurfaceGraphParameters(UnitsSystem.SI));

            createMeshResults(surfaceResults, meshRes);
        }

        /// <summary>
        /// Builds one CaseResults per load case or design case and caches it. A case that is
        /// already cached returns at once, which also keeps the Add calls at the end from hitting a
        /// duplicate key.
        /// </summary>
        private void readResultsForCase(ResultsPackage resultPackage, CaseType caseType, int caseId, IProgress<int> progressPercentage,
            IProgress<string> progressInfo, int i, double di)
        {
            if ((caseType == CaseType.Loadcase && _results.ContainsKey(caseId)) ||
                caseType == CaseType.Designcase && _reinforcement_results.ContainsKey(caseId))
                return;

            var caseResult = new CaseResults(this, caseType, caseId);

            // The cut-line accumulators are filled by processCutLineResult and
            // processCutLineReinforcementResult while surfaces are read. They are cleared before
            // and after so that values from another case never leak into this one.
            _cutLineResults.Clear();
            _cutLineReinforcementResults.Clear();

            // A reader runs only when the package kind matches the case type. On a mismatch
            // nothing is read, yet the empty CaseResults still goes through cut-line and scale
            // processing and is cached.
            if (caseResult.Type == CaseType.Loadcase && resultPackage.ResultsPackageType == ResultsPackageTypes.AnalysisStaticLoadResults)
            {
                readResultsForLoadCase(resultPackage, caseResult, progressPercentage, progressInfo, i, di);
            }

            if (caseResult.Type == CaseType.Designcase && resultPackage.ResultsPackageType == ResultsPackageTypes.DesignReinforcementResults) 
            {
                readResultsForDesignCase(resultPackage, caseResult, progressPercentage, progressInfo, i, di);
            }

            // Turns the cut-line values gathered during reading into entries of this case's
            // result.
            createCutLineResults(caseResult);
            createCutLineReinforcementResults(caseResult);

            _cutLineResults.Clear();
            _cutLineReinforcementResults.Clear();

            // Colour and size scales run only after all element results have been added, so they
            // cover every value of the case.
            caseResult.ProcessColorScale();
            caseResult.ProcessScale();

            // Load cases and design cases go to separate caches that both use the case id as key,
            // so the same number can exist in both.
            if (caseResult.Type == CaseType.Loadcase)
                _results.Add(caseResult.CaseId, caseResult);
            if (caseResult.Type == CaseType.Designcase)
                _reinforcement_results.Add(caseResult.CaseId, caseResult);
        }

        /// <summary>
        /// Reads member, area and support results for one load case, in that order. Each reader
        /// runs in its own try/catch, so a failure in one element kind still lets the others add
        /// their results.
        /// </summary>
        private void readResultsForLoadCase(ResultsPackage resultPackage, CaseResults caseResults, IProgress<int> progressPercentage, 
            IProgress<string> progressInfo, int i, double di)
        {
            var readMethods = new List<(string, List<Action<ResultsPackage, CaseResults>>)>();
            var getMembers = new List<Action<ResultsPackage, CaseResults>>();
            var getAreas = new List<Action<ResultsPackage, CaseResults>>();
            var getSupports = new List<Action<ResultsPackage, CaseResults>>();
            getMembers.Add(getMemberResults);
            getAreas.Add(getAreaResults);
            getSupports.Add(getSupportResultsNodal);
            readMethods.Add(("Member Results", getMembers));
            readMethods.Add(("Area Results", getAreas));
            readMethods.Add(("Support Results", getSupports));

            // Same progress formula as the mesh read: for example, i = 1 and di = 0.5 give 50.
            var percentage = (int)(100.0 * (i * di));
            if (progressPercentage != null)
            {
                progressPercentage.Report(percentage);
            }

            // The escaped placeholders leave {0} and {1} for the second Format, which inserts the
            // model name and the load case id.
            var infoString = string.Format("{0}: {{0}}, {1}: {{1}}",
                TextResources.Instance.GetString("STR_READING"),
                TextResources.Instance.GetString("STR_LOADCASE"));
            var info = string.Format(infoString, Name, caseResults.CaseId);
            if (progressInfo != null)
            {
                progressInfo.Report(info);
            }

            // Only the method lists (Item2) are used; the group labels play no part in reading.
            foreach (var readMethodGroup in readMethods)
            {
                var methodGroup = readMethodGroup.Item2;
                foreach (var method in methodGroup)
                {
                    try
                    {
                        method(resultPackage, caseResults);
                    }
                    catch (Exception e)
                    {
                        if (ResultsVisualiser.DEBUGMODE)
                            System.Windows.MessageBox.Show(e.InnerException + "\n" + e.Message + "\n" + e.StackTrace, "exception while reading/processing results");
                    }
                }
               
            }
        }

        /// <summary>
        /// Reads the five start-of-bar internal forces for all beams and columns of one load case
        /// and scales each value by 0.001 before building the line results.
        /// </summary>
        private void getMemberResults(ResultsPackage resultPackage, CaseResults lcRes)
        {
            var byElementFilter = new List<ElementId>();
            byElementFilter.AddRange(GetIdsFromDocBeam());
            byElementFilter.AddRange(GetIdsFromDocColumn());

            // The view filter is the LoadCase element(s) whose Number equals the case id, which
            // limits the graphs to that load case.
            var byViewFilter = GetIdsFromDocLoadcase(lcRes.CaseId);

            var resFilter = new List<LinearResultType>();
            resFilter.Add(LinearResultType.BarForceNStart);
            resFilter.Add(LinearResultType.BarForceVyStart);
            resFilter.Add(LinearResultType.BarForceVzStart);
            resFilter.Add(LinearResultType.BarForceMyStart);
            resFilter.Add(LinearResultType.BarForceMzStart);

            // The line graphs come back as separate graphs per element and result type;
            // createLineResults regroups them by element.
            var lineResults = resultPackage.GetLineGraphs(byElementFilter, byViewFilter, resFilter);

            // The 0.001 factor is applied inside extractValues: a raw value of 12500 becomes 12.5.
            createLineResults(lineResults, lcRes, ResultType.Nodal, 0.001);
        }

        /// <summary>
        /// Reads support reactions from two sources for one load case: bar-node reactions on beams
        /// and columns, and free node results on floors and walls. Both are scaled by 0.001 and
        /// added as vector support results.
        /// </summary>
        private void getSupportResultsNodal(ResultsPackage resultPackage, CaseResults lcRes)
        {
            var byElementFilterBar = new List<ElementId>();
            byElementFilterBar.AddRange(GetIdsFromDocBeam());
            byElementFilterBar.AddRange(GetIdsFromDocColumn());

            var byElementFilterSurface = new List<ElementId>();
            byElementFilterSurface.AddRange(GetIdsFromDocFloor());
            byElementFilterSurface.AddRange(GetIdsFromDocWall());

            var byViewFilter = GetIdsFromDocLoadcase(lcRes.CaseId);

            var resFilterBar = new List<LinearResultType>();
            resFilterBar.Add(LinearResultType.BarForceReactionN);
            resFilterBar.Add(LinearResultType.BarForceReactionVy);
            resFilterBar.Add(LinearResultType.BarForceReactionVz);
            resFilterBar.Add(LinearResultType.BarForceReactionMx);
            resFilterBar.Add(LinearResultType.BarForceReactionMy);
            resFilterBar.Add(LinearResultType.BarForceReactionMz);
            var resFilterSurface = new List<SurfaceResultType>();
            resFilterSurface.Add(SurfaceResultType.SurfaceFreeNx);
            resFilterSurface.Add(SurfaceResultType.SurfaceFreeNy);
            resFilterSurface.Add(SurfaceResultType.SurfaceFreeNxy);
            resFilterSurface.Add(SurfaceResultType.SurfaceFreeMx);
            resFilterSurface.Add(SurfaceResultType.SurfaceFreeMy);
            resFilterSurface.Add(SurfaceResultType.SurfaceFreeMxy);
            // Bar reactions come back as BarNodeResult entries with one value and a position along
            // the bar.
            var lineResults = resultPackage.GetBarNodeResults(byElementFilterBar, byViewFilter, resFilterBar);
            // Surface node results carry one value per node with its coordinates;
            // createSupportResultsSurface maps them onto the element face.
            var surfaceResults = resultPackage.GetSurfaceNodeResults(byElementFilterSurface, byViewFilter, resFilterSurface);


            createSupportResultsBar(lineResults, lcRes, ResultType.Nodal, 0.001);
            createSupportResultsSurface(surfaceResults, lcRes, ResultType.Nodal, 0.001);
        }

        /// <summary>
        /// Uses two queries on floors and walls: the force fields by result type, and a NodeId
        /// category graph whose values are paired with the field points by index to give each point
        /// a node id.
        /// </summary>
        private void getAreaResults(ResultsPackage resultPackage, CaseResults lcRes)
        {
            var byElementFilter = new List<ElementId>();
            byElementFilter.AddRange(GetIdsFromDocFloor());
            byElementFilter.AddRange(GetIdsFromDocWall());

            var byViewFilter = GetIdsFromDocLoadcase(lcRes.CaseId);

            var resFilter = new List<SurfaceResultType>();
            resFilter.Add(SurfaceResultType.SurfaceForceNxx);    // Nx
            resFilter.Add(SurfaceResultType.SurfaceForceNyy);    // Ny
            resFilter.Add(SurfaceResultType.SurfaceForceNxy);    // Nxy
            resFilter.Add(SurfaceResultType.SurfaceForceMx);     // Q¹
            resFilter.Add(SurfaceResultType.SurfaceForceMy);     // Q²
            resFilter.Add(SurfaceResultType.SurfaceForceMxx);    // Mx
            resFilter.Add(SurfaceResultType.SurfaceForceMyy);    // My
            resFilter.Add(SurfaceResultType.SurfaceForceMxy);    // Mxy

            var categoryFilter = new List<string>();
            categoryFilter.Add("NodeId");

            var fieldResults = resultPackage.GetSurfaceGraphs(byElementFilter, byViewFilter, resFilter);
            // The NodeId graph is requested separately because category graphs and result-type
            // graphs come from different GetSurfaceGraphs overloads.
            var indexResults = resultPackage.GetSurfaceGraphs(byElementFilter, byViewFilter, categoryFilter
                , new SurfaceGraphParameters(UnitsSystem.SI));

            // Forces and moments are scaled by 0.001, like the member and support results.
            createAreaResults(fieldResults, indexResults, lcRes, ResultType.Nodal, 0.001);
        }

        /// <summary>
        /// Reads beam, column and area reinforcement for one design case. Beams and columns share
        /// the first group and areas form the second; each reader has its own try/catch.
        /// </summary>
        private void readResultsForDesignCase(ResultsPackage resultPackage, CaseResults caseResults, IProgress<int> progressPercentage,
            IProgress<string> progressInfo, int i, double di)
        {
            var readMethods = new List<(string, List<Action<ResultsPackage, CaseResults>>)>();
            var getBeams = new List<Action<ResultsPackage, CaseResults>>();
            var getColumns = new List<Action<ResultsPackage, CaseResults>>();
            var getAreas = new List<Action<ResultsPackage, CaseResults>>();
            getBeams.Add(getBeamReinforcement);
            getBeams.Add(getColumnReinforcement);
            getAreas.Add(getAreaReinforcement);
            readMethods.Add(("Member Reinforcement Results", getBeams));
            readMethods.Add(("Area Reinforcement Results", getAreas));

            // For example, i = 4 and di = 0.2 give (int)80.0 = 80.
            var percentage = (int)(100.0 * (i * di));
            if (progressPercentage != null)
            {
                progressPercentage.Report(percentage);
            }

            // Fills the localized reading and design case words now, leaving {0} and {1} for the
            // model name and the design case id.
            var infoString = string.Format("{0}: {{0}}, {1}: {{1}}",
                TextResources.Instance.GetString("STR_READING"),
                TextResources.Instance.GetString("STR_DESIGNCASE"));
            var info = string.Format(infoString, Name, caseResults.CaseId);
            if (progressInfo != null)
            {
                progressInfo.Report(info);
            }

            foreach (var readMethodGroup in readMethods)
            {
                var methodGroup = readMethodGroup.Item2;
                foreach (var method in methodGroup)
                {
                    try
                    {
                        method(resultPackage, caseResults);
                    }
                    catch (Exception e)
                    {
                        if (ResultsVisualiser.DEBUGMODE)
                            System.Windows.MessageBox.Show(e.InnerException + "\n" + e.Message + "\n" + e.StackTrace, "exception while reading/processing reinforcement results");
                    }
                }

            }
        }

        /// <summary>
        /// Reinforcement packages are not split by load case, so no view filter is passed. The
        /// three category names are read positionally later: createBeamReinforcement assumes the
        /// returned graphs follow this order.
        /// </summary>
        private void getBeamReinforcement(ResultsPackage resultPackage, CaseResults dcRes)
        {
            var byElementFilter = GetIdsFromDocBeam();

            var resFilter = new List<LinearResultType>();
            resFilter.Add(LinearResultType.BarReinforceLongitudinal);
            resFilter.Add(LinearResultType.BarReinforceShear);

            var catFilter = new List<string>();
            catFilter.Add("beam_LongitudinalLateral");
            catFilter.Add("beam_Shear");
            catFilter.Add("beam_ShearFlange");

            // The built-in longitudinal and shear graphs provide the positions along the bar that
            // all beam reinforcement values are plotted at.
            var fieldResults = resultPackage.GetLineGraphs(byElementFilter, new List<ElementId>(), resFilter);
            var indexResults = resultPackage.GetLineGraphs(byElementFilter, new List<ElementId>(), catFilter
                , new LineGraphParameters(UnitsSystem.SI));


            createBeamReinforcement(fieldResults, indexResults, dcRes);
        }

        /// <summary>
        /// Columns use only the three category graphs; createColumnReinforcement reads them by
        /// position as longitudinal, constructive and shear.
        /// </summary>
        private void getColumnReinforcement(ResultsPackage resultPackage, CaseResults dcRes)
        {
            var byElementFilter = GetIdsFromDocColumn();
            var catFilter = new List<string>();
            catFilter.Add("column_Longitudinal");
            catFilter.Add("column_Constructive");
            catFilter.Add("column_Shear");

            var indexResults = resultPackage.GetLineGraphs(byElementFilter, new List<ElementId>(), catFilter
                , new LineGraphParameters(UnitsSystem.SI));


            createColumnReinforcement(indexResults, dcRes);
        }

        /// <summary>
        /// Area reinforcement uses four built-in result types, plus a category query that must
        /// return exactly two graphs per element: area_Shear first and NodeId second.
        /// </summary>
        private void getAreaReinforcement(ResultsPackage resultPackage, CaseResults dcRes)
        {
            var byElementFilter = new List<ElementId>();
            byElementFilter.AddRange(GetIdsFromDocFloor());
            byElementFilter.AddRange(GetIdsFromDocWall());

            var resFilter = new List<SurfaceResultType>();
            resFilter.Add(SurfaceResultType.SurfaceReinforceLongitudinalNegative);
            resFilter.Add(SurfaceResultType.SurfaceReinforceLongitudinalPositive);
            resFilter.Add(SurfaceResultType.SurfaceReinforceTransverseNegative);
            resFilter.Add(SurfaceResultType.SurfaceReinforceTransversePositive);

            var categoryFilter = new List<string>();
            categoryFilter.Add("area_Shear");
            categoryFilter.Add("NodeId");


            var fieldResults = resultPackage.GetSurfaceGraphs(byElementFilter, new List<ElementId>(), resFilter, new SurfaceGraphParameters(UnitsSystem.SI));
            var indexResults = resultPackage.GetSurfaceGraphs(byElementFilter, new List<ElementId>(), categoryFilter
                , new SurfaceGraphParameters(UnitsSystem.SI));

            // No scaling factor is passed, so reinforcement values keep their raw size
            // (extractValues defaults to 1.0).
            createAreaReinforcement(fieldResults, indexResults, dcRes, ResultType.Nodal);
        }

        /// <summary>
        /// Beams are FamilyInstances whose StructuralType is Beam. Each call runs a new collector
        /// over the whole document.
        /// </summary>
        private List<ElementId> GetIdsFromDocBeam()
        {
            return new FilteredElementCollector(this.Doc).OfClass(typeof(FamilyInstance)).OfType<FamilyInstance>().Where(e => e.StructuralType == StructuralType.Beam).Select(e => e.Id).ToList();
        }

        /// <summary>
        /// Columns are FamilyInstances whose StructuralType is Column.
        /// </summary>
        private List<ElementId> GetIdsFromDocColumn()
        {
            return new FilteredElementCollector(this.Doc).OfClass(typeof(FamilyInstance)).OfType<FamilyInstance>().Where(e => e.StructuralType == StructuralType.Column).Select(e => e.Id).ToList();
        }

        /// <summary>
        /// Every Floor element in the document, with no further filtering.
        /// </summary>
        private List<ElementId> GetIdsFromDocFloor()
        {
            return new FilteredElementCollector(this.Doc).OfClass(typeof(Floor)).OfType<Floor>().Select(e => e.Id).ToList();
        }

        /// <summary>
        /// Every Wall element in the document; createAreaResults later uses the Wall type to choose
        /// the wall or slab category.
        /// </summary>
        private List<ElementId> GetIdsFromDocWall()
        {
            return new FilteredElementCollector(this.Doc).OfClass(typeof(Wall)).OfType<Wall>().Select(e => e.Id).ToList();
        }

        /// <summary>
        /// Collects every structural LoadCase element whose Number equals lcId. The list can be
        /// empty, or hold more than one id if several load cases share the number.
        /// </summary>
        private List<ElementId> GetIdsFromDocLoadcase(int lcId)
        {
            var elements = new FilteredElementCollector(this.Doc).OfCategory(BuiltInCategory.OST_LoadCases).ToElements();
            var ret = new List<ElementId>();
            foreach (var e in elements)
            {
                if (e is Autodesk.Revit.DB.Structure.LoadCase && (e as Autodesk.Revit.DB.Structure.LoadCase).Number == lcId)
                {
                    ret.Add(e.Id);
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Builds the FE mesh of each surface from the nine graphs requested in getMeshResults.
        /// Graph 0 gives node points and ids, graphs 1 to 8 give two sets of four corner-index
        /// lists. Surfaces without a face or a face reference are skipped. Cut-line positions are
        /// post-processed once after all surfaces.
        /// </summary>
        private void createMeshResults(IList<SurfaceGraph> list, MeshResults meshResults)
        {
            var surfaceResultDictionary = resultsToDictionary(list);
            foreach (var surfaceGuid in surfaceResultDictionary.Keys)
            {
                var (item1, item2) = surfaceResultDictionary[surfaceGuid];
                var surface = item1;
                if (surface != null)
                {
                    var face = ResultsHelper.GetFace(surface);
                    if (face == null || face.Reference == null)
                        continue;
                    var surfaceResults = item2;

                    if (surfaceResults.Any())
                    {
                        var area = new StructuralArea();
                            
                        area.Guid = surfaceGuid;
                        // The NodeId graph supplies both the point coordinates and the node id of
                        // each point, with the double values cast to int.
                        var firstElementResults = surfaceResults[0];
                        area.Points = firstElementResults.Points.Select(p => new BrareRio.Analysis.Data.Point(p.X, p.Y, p.Z)).ToList();
                        area.NodeIds = firstElementResults.Values.Select(v => (int)v).ToList();

                        var indices = new List<int[]>();
                        // These indexes assume every element returns all nine graphs in request
                        // order; with fewer graphs this throws, and readMeshResults catches it.
                        var q11 = surfaceResults[1].Values.Select(v => (int)v).ToList();
                        var q21 = surfaceResults[2].Values.Select(v => (int)v).ToList();
                        var q31 = surfaceResults[3].Values.Select(v => (int)v).ToList();
                        var q41 = surfaceResults[4].Values.Select(v => (int)v).ToList();
                        var add = false;
                        // Reads the first corner set (graphs 1 to 4), then the second (graphs 5 to
                        // 8). A -1 in the first corner list ends both passes. For example, q11 =
                        // [0, 5, -1] adds two elements and stops the loop.
                        for (int i = 0; i < 2 && !add; i++)
                        {
                            for (int j = 0; j < q11.Count && !add; j++)
                            {
                                if (q11[j] == -1)
                                {
                                    add = true;
                                    break;
                                }

                                // A -1 in the fourth corner marks a triangle, which is stored as a
                                // degenerate quad by repeating the third corner: corners 4, 7, 9,
                                // -1 become [4, 7, 9, 9].
                                indices.Add(new int[] { q11[j], q21[j], q31[j], (q41[j] != -1) ? q41[j] : q31[j] });
                            }

                            q11 = surfaceResults[5].Values.Select(v => (int)v).ToList();
                            q21 = surfaceResults[6].Values.Select(v => (int)v).ToList();
                            q31 = surfaceResults[7].Values.Select(v => (int)v).ToList();
                            q41 = surfaceResults[8].Values.Select(v => (int)v).ToList();
                        }

                        area.Indices = indices;

                        // The mesh and the cut-line positions are built from the same area, so
                        // both share the same node numbering.
                        createFeMesh(area, face, meshResults);
                            
                        createCutLinePositions(area, face);
                    }
                }
            }

            postProcessCutlinesPositions();
        }

        /// <summary>
        /// Builds one line result per beam or column from the five start forces. Each member is
        /// skipped when it has no analytical model, no curve, or no values at all. Plain values and
        /// smoothed moment curves are both stored.
        /// </summary>
        private void createLineResults(IList<LineGraph> list, CaseResults lcRes, ResultType resultType, double fac)
        {
            var lineResultDictionary = resultsToDictionary(list);
            foreach (var lineGuid in lineResultDictionary.Keys)
            {
                var (item1, item2) = lineResultDictionary[lineGuid];
                var memberResults = item2;
                var memberInfo = item1;
                if (memberInfo == null)
                    continue;

                var analyticalModel = memberInfo.GetAnalyticalModel();
                if (analyticalModel == null || !ResultsHelper.GetCurveWithReference(analyticalModel, out var curve, out var reference))
                    continue;

                // Any member that is not a Column, including beams and braces, is drawn with the
                // beam category and beam scales.
                var isBeam = (memberInfo as FamilyInstance).StructuralType != StructuralType.Column;
                
                var valueTypes = new List<LinearResultType>();
                valueTypes.Add(LinearResultType.BarForceNStart);
                valueTypes.Add(LinearResultType.BarForceVyStart);
                valueTypes.Add(LinearResultType.BarForceVzStart);
                valueTypes.Add(LinearResultType.BarForceMyStart);
                valueTypes.Add(LinearResultType.BarForceMzStart);

                // Missing result types come back filled with zeros up to the longest list.
                // maxResultType names that longest list, and an empty one means this member has no
                // data.
                var valueLists = extractValues(memberResults, valueTypes, out var maxResultType, fac);
                if (!valueLists[maxResultType].Any())
                    continue;

                var N = valueLists[LinearResultType.BarForceNStart];
                var VY = valueLists[LinearResultType.BarForceVyStart];
                var VZ = valueLists[LinearResultType.BarForceVzStart];
                var MY = valueLists[LinearResultType.BarForceMyStart];
                var MZ = valueLists[LinearResultType.BarForceMzStart];

                // Each U position (metres) is converted to feet and then to a normalized curve
                // parameter; a point halfway along the curve gives 0.5.
                var domains = memberResults.First(e => e.ResultType == maxResultType).Points
                    .Select(p => curve.ComputeNormalizedParameter(BrareRio.Utils.Units.m2ft(p.U))).ToList();

                var memberOrientation = analyticalModel.GetLocalCoordinateSystem();

                // A null result means the positions could not be placed on the curve, and the
                // member is then left out.
                var points = getFieldDomainPoints(curve, domains);

                if (points != null)
                {
                    var resultLine = new ElementResultLine(curve);
                    resultLine.SetDomainPoints(points);
                    // Each force gets a direction from the member's local axes and a scale type
                    // chosen by beam or column, so beams and columns are scaled separately.
                    resultLine.SetValues(DisplayValue.member_N, getFieldValues(N, true, getDirMember(DisplayValue.member_N, memberOrientation), isBeam ? ScaleType.beam_N : ScaleType.column_N, lcRes));
                    resultLine.SetValues(DisplayValue.member_MY, getFieldValues(MY, true, getDirMember(DisplayValue.member_MY, memberOrientation), isBeam ? ScaleType.beam_MY : ScaleType.column_MY, lcRes));
                    resultLine.SetValues(DisplayValue.member_MZ, getFieldValues(MZ, true, getDirMember(DisplayValue.member_MZ, memberOrientation), isBeam ? ScaleType.beam_MZ : ScaleType.column_MZ, lcRes));
                    resultLine.SetValues(DisplayValue.member_VY, getFieldValues(VY, true, getDirMember(DisplayValue.member_VY, memberOrientation), isBeam ? ScaleType.beam_VY : ScaleType.column_VY, lcRes));
                    resultLine.SetValues(DisplayValue.member_VZ, getFieldValues(VZ, true, getDirMember(DisplayValue.member_VZ, memberOrientation), isBeam ? ScaleType.beam_VZ : ScaleType.column_VZ, lcRes));

                    List<double> smoothedPositionsMY, smoothedMY;
                    // Each moment is smoothed together with its matching shear (MY with VZ, MZ
                    // with VY). The result gets its own positions, which are stored apart from the
                    // raw domain points.
                    ElementResultLine.SmootheBendingMoments(domains.ToList(), MY.ToList(), VZ.ToList(), out smoothedPositionsMY, out smoothedMY);
                    resultLine.SetSmoothedDomainPoints(DisplayValue.member_MY, getFieldDomainPoints(curve, smoothedPositionsMY));
                    resultLine.SetSmoothedValues(DisplayValue.member_MY, getFieldValues(smoothedMY, true, getDirMember(DisplayValue.member_MY, memberOrientation), isBeam ? ScaleType.beam_MY : ScaleType.column_MY, lcRes));

                    List<double> smoothedPositionsMZ, smoothedMZ;
                    ElementResultLine.SmootheBendingMoments(domains.ToList(), MZ.ToList(), VY.ToList(), out smoothedPositionsMZ, out smoothedMZ);
                    resultLine.SetSmoothedDomainPoints(DisplayValue.member_MZ, getFieldDomainPoints(curve, smoothedPositionsMZ));
                    resultLine.SetSmoothedValues(DisplayValue.member_MZ, getFieldValues(smoothedMZ, true, getDirMember(DisplayValue.member_MZ, memberOrientation), isBeam ? ScaleType.beam_MZ : ScaleType.column_MZ, lcRes));

                    // Results are keyed by the element UniqueId that resultsToDictionary used for
                    // grouping.
                    lcRes.AddElementResult(lineGuid, isBeam
                            ? CategoryType.beam
                            : CategoryType.column, resultType, DisplayType.scalar, resultLine);
                }

            }
        }

        /// <summary>
        /// Builds per-node area forces for each floor or wall, attaches node ids from the extra
        /// NodeId graph, adds the area result and feeds the same values to cut-line processing.
        /// Cut-line results are post-processed once after all surfaces.
        /// </summary>
        private void createAreaResults(IList<SurfaceGraph> listBuiltIn, IList<SurfaceGraph> listAdditional, CaseResults caseResult, ResultType resultType, double fac)
        {
            var surfaceResultDictionaryBuiltIn = resultsToDictionary(listBuiltIn);
            var surfaceResultDictionaryAdditional = resultsToDictionary(listAdditional);
            foreach (var surfaceGuid in surfaceResultDictionaryBuiltIn.Keys)
            {
                var (item1, item2) = surfaceResultDictionaryBuiltIn[surfaceGuid];
                var surface = item1;
                if (surface != null)
                {
                    var face = ResultsHelper.GetFace(surface);
                    if (face != null)
                    {
                        var surfaceResults = item2;
                        if (surfaceResults.Any())
                        {
                            // Identity is the fallback when the surface has no analytical model.
                            // After the rotation by π about X, BasisX stays the local X, while
                            // BasisY and BasisZ flip sign. With identity, localZ becomes (0, 0,
                            // -1).
                            var orientationTransform = Transform.Identity;

                            var orientation = surface.GetAnalyticalModel()?.GetLocalCoordinateSystem();
                            if (orientation != null)
                                orientationTransform = orientation;

                            // Rotate the transform
                            orientationTransform = orientationTransform * Transform.CreateRotation(XYZ.BasisX, Math.PI);

                            var valueTypes = new List<SurfaceResultType>();
                            valueTypes.Add(SurfaceResultType.SurfaceForceNxx);
                            valueTypes.Add(SurfaceResultType.SurfaceForceNyy);
                            valueTypes.Add(SurfaceResultType.SurfaceForceNxy);
                            valueTypes.Add(SurfaceResultType.SurfaceForceMx);
                            valueTypes.Add(SurfaceResultType.SurfaceForceMy);
                            valueTypes.Add(SurfaceResultType.SurfaceForceMxx);
                            valueTypes.Add(SurfaceResultType.SurfaceForceMyy);
                            valueTypes.Add(SurfaceResultType.SurfaceForceMxy);

                            // Types the package does not return are filled with zeros, so every
                            // list below can be indexed by j up to the point count.
                            var valueLists = extractValues(surfaceResults, valueTypes, out var maxResultType, fac);
                            if (!valueLists[maxResultType].Any())
                                continue;

                            var NXX = valueLists[SurfaceResultType.SurfaceForceNxx];
                            var NYY = valueLists[SurfaceResultType.SurfaceForceNyy];
                            var MXX = valueLists[SurfaceResultType.SurfaceForceMxx];
                            var MYY = valueLists[SurfaceResultType.SurfaceForceMyy];
                            var MX = valueLists[SurfaceResultType.SurfaceForceMx];
                            var MY = valueLists[SurfaceResultType.SurfaceForceMy];
                            var NXY = valueLists[SurfaceResultType.SurfaceForceNxy];
                            var MXY = valueLists[SurfaceResultType.SurfaceForceMxy];


                            // Positions come from the graph with the most values, which is the
                            // length used for every per-point index below.
                            var points = surfaceResults.First(e => e.ResultType == maxResultType).Points.ToList();

                            var nodeIds = new List<double>();
                            if (surfaceResultDictionaryAdditional.ContainsKey(surfaceGuid))
                            {
                                var (item1Add, item2Add) = surfaceResultDictionaryAdditional[surfaceGuid];
                                // Node ids are used only when exactly one NodeId graph came back
                                // for this surface; otherwise each point gets NodeId -1.
                                if (item2Add.Count == 1)
                                {
                                    nodeIds = item2Add[0].Values.ToList();
                                }
                            }

                            var areaForces = new List<AreaResults>();
                            for (int j = 0; j < points.Count; j++)
                            {
                                var result = new AreaResults();
                                result.Guid = surfaceGuid;
                                result.LoadCaseId = caseResult.CaseId;
                                result.localX = new Data.Vector(orientationTransform.BasisX.X, orientationTransform.BasisX.Y, orientationTransform.BasisX.Z);
                                result.localZ = new Data.Vector(orientationTransform.BasisZ.X, orientationTransform.BasisZ.Y, orientationTransform.BasisZ.Z);


                                // With 10 points and 8 node ids, points 8 and 9 get NodeId -1.
                                result.NodeId = (j < nodeIds.Count ? (int)nodeIds[j] : -1);
                                result.Position = new BrareRio.Analysis.Data.Point(points[j].X, points[j].Y, points[j].Z);
                                result.NXX = NXX[j];
                                result.NYY = NYY[j];
                                result.NXY = NXY[j];
                                // The Mx and My result types fill the VX and VY fields, matching
                                // the labels noted in getAreaResults.
                                result.VX = MX[j];
                                result.VY = MY[j];
                                result.MXX = MXX[j];
                                result.MYY = MYY[j];
                                result.MXY = MXY[j];

                                areaForces.Add(result);
                            }

                            // Walls get the wall category; everything else from the floor filter
                            // is treated as slab.
                            createAreaResult(areaForces, surfaceGuid, face, resultType, caseResult, surface is Wall
                                ? CategoryType.wall
                                : CategoryType.slab);

                            processCutLineResult(areaForces, surfaceGuid);
                        }
                    }
                }
            }

            postProcessCutLineResults();

        }

        /// <summary>
        /// Builds support reaction results for each bar from its node reactions. Each BarNodeResult
        /// gives one value at a position X along the bar. A single support position becomes a point
        /// result; several become a line result along the curve.
        /// </summary>
        private void createSupportResultsBar(IList<BarNodeResult> list, CaseResults lcRes, ResultType resultType, double fac)
        {
            var lineResultDictionary = resultsToDictionary(list);
            foreach (var lineGuid in lineResultDictionary.Keys)
            {
                var memberResults = lineResultDictionary[lineGuid].Item2;
                var memberInfo = lineResultDictionary[lineGuid].Item1;
                if (memberInfo == null || !memberResults.Any())
                    continue;

                var valueTypes = new List<LinearResultType>();
                valueTypes.Add(LinearResultType.BarForceReactionN);
                valueTypes.Add(LinearResultType.BarForceReactionVy);
                valueTypes.Add(LinearResultType.BarForceReactionVz);
                valueTypes.Add(LinearResultType.BarForceReactionMx);
                valueTypes.Add(LinearResultType.BarForceReactionMy);
                valueTypes.Add(LinearResultType.BarForceReactionMz);
                
                var valueLists = extractValues(memberResults, valueTypes, out var maxResultType, fac);
                if (!valueLists[maxResultType].Any())
                    continue;


                var N = valueLists[LinearResultType.BarForceReactionN];
                var VY = valueLists[LinearResultType.BarForceReactionVy];
                var VZ = valueLists[LinearResultType.BarForceReactionVz];
                var MX = valueLists[LinearResultType.BarForceReactionMx];
                var MY = valueLists[LinearResultType.BarForceReactionMy];
                var MZ = valueLists[LinearResultType.BarForceReactionMz];

                var analyticalModel = memberInfo.GetAnalyticalModel();
                if (analyticalModel == null || !ResultsHelper.GetCurveWithReference(analyticalModel, out var curve, out var reference))
                    continue;
                // One normalized curve parameter per node result of the longest type; X is in
                // metres and is converted to feet first.
                var domains = memberResults.Where(e => e.ResultType == maxResultType)
                    .Select(e => curve.ComputeNormalizedParameter(BrareRio.Utils.Units.m2ft(e.X))).ToList();

                ElementResult resultLine = null;
                if (domains.Count == 1)
                {
                    // The second argument true tells Evaluate that the parameter is normalized,
                    // for example 0.0 at the start of the bar.
                    var pPoint = curve.Evaluate(domains.First(), true);
                    var points = getFieldDomainPoints(pPoint);

                    if (points != null)
                    {
                        resultLine = new ElementResultPoint(pPoint);
                        resultLine.SetDomainPoints(points);
                    }
                }
                else
                {
                    var points = getFieldDomainPoints(curve, domains);
                    if (points != null)
                    {
                        resultLine = new ElementResultLine(curve);
                        resultLine.SetDomainPoints(points);
                    }
                }

                if (resultLine != null)
                {
                    // calcVectorArraySupport combines up to three components; null leaves an axis
                    // out, so P uses N, VY and VZ together while PX uses N alone.
                    resultLine.SetValues(DisplayValue.support_P, getFieldValues(calcVectorArraySupport(N, VY, VZ), true, ScaleType.support_P_Nodal, lcRes));
                    resultLine.SetValues(DisplayValue.support_M, getFieldValues(calcVectorArraySupport(MX, MY, MZ), true, ScaleType.support_M_Nodal, lcRes));
                    resultLine.SetValues(DisplayValue.support_PX, getFieldValues(calcVectorArraySupport(N, null, null), true, ScaleType.support_P_Nodal, lcRes));
                    resultLine.SetValues(DisplayValue.support_PY, getFieldValues(calcVectorArraySupport(null, VY, null), true, ScaleType.support_P_Nodal, lcRes));
                    resultLine.SetValues(DisplayValue.support_PZ, getFieldValues(calcVectorArraySupport(null, null, VZ), true, ScaleType.support_P_Nodal, lcRes));
                    resultLine.SetValues(DisplayValue.support_MX, getFieldValues(calcVectorArraySupport(MX, null, null), true, ScaleType.support_M_Nodal, lcRes));
                    resultLine.SetValues(DisplayValue.support_MY, getFieldValues(calcVectorArraySupport(null, MY, null), true, ScaleType.support_M_Nodal, lcRes));
                    resultLine.SetValues(DisplayValue.support_MZ, getFieldValues(calcVectorArraySupport(null, null, MZ), true, ScaleType.support_M_Nodal, lcRes));

                    lcRes.AddElementResult(lineGuid, CategoryType.support, resultType, DisplayType.vector, resultLine);
                }
            }
        }

        /// <summary>
        /// Builds support results on surfaces: node coordinates in metres are converted to feet,
        /// mapped into the face's 2D domain, and given the same eight vector values as bar
        /// supports.
        /// </summary>
        private void createSupportResultsSurface(IList<SurfaceNodeResult> list, CaseResults lcRes, ResultType resultType, double fac)
        {
            var surfaceResultDictionary = resultsToDictionary(list);
            foreach (var surfaceGuid in surfaceResultDictionary.Keys)
            {
                var areaResults = surfaceResultDictionary[surfaceGuid].Item2;
                var info = surfaceResultDictionary[surfaceGuid].Item1;
                if (info == null || !areaResults.Any())
                    continue;

                var face = ResultsHelper.GetFace(info);
                if (face == null)
                    continue;

                var valueTypes = new List<SurfaceResultType>();
                valueTypes.Add(SurfaceResultType.SurfaceFreeNx);
                valueTypes.Add(SurfaceResultType.SurfaceFreeNy);
                valueTypes.Add(SurfaceResultType.SurfaceFreeNxy);
                valueTypes.Add(SurfaceResultType.SurfaceFreeMx);
                valueTypes.Add(SurfaceResultType.SurfaceFreeMy);
                valueTypes.Add(SurfaceResultType.SurfaceFreeMxy);

                var valueLists = extractValues(areaResults, valueTypes, out var maxResultType, fac);
                if (!valueLists[maxResultType].Any())
                    continue;

                var NX = valueLists[SurfaceResultType.SurfaceFreeNx];
                var NY = valueLists[SurfaceResultType.SurfaceFreeNy];
                var NXY = valueLists[SurfaceResultType.SurfaceFreeNxy];
                var MX = valueLists[SurfaceResultType.SurfaceFreeMx];
                var MY = valueLists[SurfaceResultType.SurfaceFreeMy];
                var MXY = valueLists[SurfaceResultType.SurfaceFreeMxy];

                // This query is lazy; it runs when getFieldDomainPoints enumerates it.
                var points = areaResults.Where(e => e.ResultType == maxResultType)
                    .Select(p => ResultsHelper.M2Feet(new XYZ(p.X, p.Y, p.Z)));

                var points2D = getFieldDomainPoints(face, points);
                if (points2D != null)
                {
                    var resultArea = new ElementResultArea(face);
                    resultArea.SetDomainPoints(points2D);
                    // The in-plane shear NXY fills the third component of P and of PZ, and MXY
                    // fills the third component of M and of MZ.
                    resultArea.SetValues(DisplayValue.support_P, getFieldValues(calcVectorArraySupport(NX, NY, NXY), true, ScaleType.support_P_Nodal, lcRes));
                    resultArea.SetValues(DisplayValue.support_M, getFieldValues(calcVectorArraySupport(MX, MY, MXY), true, ScaleType.support_M_Nodal, lcRes));
                    resultArea.SetValues(DisplayValue.support_PX, getFieldValues(calcVectorArraySupport(NX, null, null), true, ScaleType.support_P_Nodal, lcRes));
                    resultArea.SetValues(DisplayValue.support_PY, getFieldValues(calcVectorArraySupport(null, NY, null), true, ScaleType.support_P_Nodal, lcRes));
                    resultArea.SetValues(DisplayValue.support_PZ, getFieldValues(calcVectorArraySupport(null, null, NXY), true, ScaleType.support_P_Nodal, lcRes));
                    resultArea.SetValues(DisplayValue.support_MX, getFieldValues(calcVectorArraySupport(MX, null, null), true, ScaleType.support_M_Nodal, lcRes));
                    resultArea.SetValues(DisplayValue.support_MY, getFieldValues(calcVectorArraySupport(null, MY, null), true, ScaleType.support_M_Nodal, lcRes));
                    resultArea.SetValues(DisplayValue.support_MZ, getFieldValues(calcVectorArraySupport(null, null, MXY), true, ScaleType.support_M_Nodal, lcRes));

                    lcRes.AddElementResult(surfaceGuid, CategoryType.support, resultType, DisplayType.vector, resultArea);
                }
            }
        }

        /// <summary>
        /// Builds beam reinforcement lines. The loop runs over elements that have category graphs
        /// and also need built-in graphs. Built-in longitudinal and shear values give the
        /// positions; category graphs add lateral, shear and flange-shear values when present.
        /// </summary>
        private void createBeamReinforcement(IList<LineGraph> listBuiltIn, IList<LineGraph> listAdditional, CaseResults dcRes)
        {
            var lineResultDictionaryBuiltIn = resultsToDictionary(listBuiltIn);
            var lineResultDictionaryAdditional = resultsToDictionary(listAdditional);
            foreach (var lineGuid in lineResultDictionaryAdditional.Keys)
            {
                var memberInfo = lineResultDictionaryAdditional[lineGuid].Item1;
                if (memberInfo == null || !lineResultDictionaryBuiltIn.ContainsKey(lineGuid))
                    continue;

                var analyticalModel = memberInfo.GetAnalyticalModel();
                if (analyticalModel == null || !ResultsHelper.GetCurveWithReference(analyticalModel, out var curve, out var reference))
                    continue;
                
                var beamReinforcementResults = lineResultDictionaryBuiltIn[lineGuid].Item2;

                var valueTypes = new List<LinearResultType>();
                valueTypes.Add(LinearResultType.BarReinforceLongitudinal);
                valueTypes.Add(LinearResultType.BarReinforceShear);

                // No factor is given, so values stay unscaled; missing types are filled with
                // zeros.
                var valueLists = extractValues(beamReinforcementResults, valueTypes, out var maxResultType);
                
                var lr = valueLists[LinearResultType.BarReinforceLongitudinal];
                var tr = valueLists[LinearResultType.BarReinforceShear  ];

                List<double> sx = null, yr = null, tu = null;
                if (lineResultDictionaryAdditional.ContainsKey(lineGuid))
                {
                    var beamAdditionalReinforcementResults = lineResultDictionaryAdditional[lineGuid].Item2;
                    // The category graphs are matched by count and order. Two graphs are taken as
                    // shear and shear flange (no lateral), three as lateral, shear and shear
                    // flange. Any other count leaves all three null.
                    if (beamAdditionalReinforcementResults.Count == 2)
                    {
                        yr = beamAdditionalReinforcementResults[0].Points.Select(p => p.V).ToList();
                        tu = beamAdditionalReinforcementResults[1].Points.Select(p => p.V).ToList();
                    }
                    if (beamAdditionalReinforcementResults.Count == 3)
                    {
                        sx = beamAdditionalReinforcementResults[0].Points.Select(p => p.V).ToList();
                        yr = beamAdditionalReinforcementResults[1].Points.Select(p => p.V).ToList();
                        tu = beamAdditionalReinforcementResults[2].Points.Select(p => p.V).ToList();
                    }
                }
                
                // The positions come from the longest built-in graph; U is in metres and is
                // normalized on the curve after conversion to feet.
                var domains = beamReinforcementResults.First(e => e.ResultType == maxResultType).Points
                    .Select(p => curve.ComputeNormalizedParameter(BrareRio.Utils.Units.m2ft(p.U)));

                var points = getFieldDomainPoints(curve, domains);

                if (points != null)
                {
                    var resultLine = new ElementResultLine(curve);
                    resultLine.SetDomainPoints(points);

                    var memberOrientation = analyticalModel.GetLocalCoordinateSystem();

                    XYZ dirX, dirY;
                    // Derives two transverse directions from the member's local Z axis; they
                    // orient the values drawn below.
                    getDirNormal(memberOrientation.BasisZ, out dirX, out dirY);

                    resultLine.SetValues(DisplayValue.reinforcement_beam_LongitudinalUpper, getFieldValues(lr, true, dirX, ScaleType.reinforcement_beam_Longitudinal, dcRes));
                    resultLine.SetValues(DisplayValue.reinforcement_beam_LongitudinalLower, getFieldValues(tr, true, dirY, ScaleType.reinforcement_beam_Longitudinal, dcRes));
                    resultLine.SetValues(DisplayValue.reinforcement_beam_LongitudinalLateral, getFieldValues(sx, true, dirX, ScaleType.reinforcement_beam_Longitudinal, dcRes));
                    resultLine.SetValues(DisplayValue.reinforcement_beam_Shear, getFieldValues(yr, true, dirX, ScaleType.reinforcement_beam_Shear, dcRes));
                    resultLine.SetValues(DisplayValue.reinforcement_beam_ShearFlange, getFieldValues(tu, true, dirY, ScaleType.reinforcement_beam_Shear, dcRes));
                    dcRes.AddElementResult(lineGuid, CategoryType.reinforcement_beam, ResultType.Nodal, DisplayType.scalar, resultLine);
                }

            }
        }

        /// <summary>
        /// Builds column reinforcement lines from the three category graphs alone.
        /// resultsToDictionary never stores an element without a graph, so graph 0 always exists
        /// and supplies the positions.
        /// </summary>
        private void createColumnReinforcement( IList<LineGraph> listAdditional, CaseResults dcRes)
        {
            var lineResultDictionaryAdditional = resultsToDictionary(listAdditional);
            foreach (var lineGuid in lineResultDictionaryAdditional.Keys)
            {
                var memberInfo = lineResultDictionaryAdditional[lineGuid].Item1;
                if (memberInfo == null)
                    continue;
                var analyticalModel = memberInfo.GetAnalyticalModel();
                if (analyticalModel == null || !ResultsHelper.GetCurveWithReference(analyticalModel, out var curve, out var reference))
                    continue;
                
                    
                var columnReinforcementResults = lineResultDictionaryAdditional[lineGuid].Item2;
                List<double> lc = null, cn=null, qm=null;

                // Only the exact count of three is mapped, as longitudinal, constructive and
                // shear; any other count leaves all three lists null.
                if (columnReinforcementResults.Count == 3)
                {
                    lc = columnReinforcementResults[0].Points.Select(p => p.V).ToList();
                    cn = columnReinforcementResults[1].Points.Select(p => p.V).ToList();
                    qm = columnReinforcementResults[2].Points.Select(p => p.V).ToList();
                }
                var domains = columnReinforcementResults[0].Points.Select(p => curve.ComputeNormalizedParameter(BrareRio.Utils.Units.m2ft(p.U)));

                var points = getFieldDomainPoints(curve, domains);

                if (points != null)
                {
                    var resultLine = new ElementResultLine(curve);
                    resultLine.SetDomainPoints(points);
                    var memberOrientation = analyticalModel.GetLocalCoordinateSystem();

                    XYZ dirX, dirY;
                    getDirNormal(memberOrientation.BasisZ, out dirX, out dirY);

                    // All three values are drawn along the member's local Z, and the constructive
                    // amount shares the longitudinal scale.
                    resultLine.SetValues(DisplayValue.reinforcement_column_Longitudinal, getFieldValues(lc, true, memberOrientation.BasisZ, ScaleType.reinforcement_column_Longitudinal    , dcRes));
                    resultLine.SetValues(DisplayValue.reinforcement_column_Constructive, getFieldValues(cn, true, memberOrientation.BasisZ, ScaleType.reinforcement_column_Longitudinal      , dcRes));
                    resultLine.SetValues(DisplayValue.reinforcement_column_Shear, getFieldValues(qm, true, memberOrientation.BasisZ, ScaleType.reinforcement_column_Shear, dcRes));
                    dcRes.AddElementResult(lineGuid, CategoryType.reinforcement_column, ResultType.Nodal, DisplayType.scalar, resultLine);
                }
            }
        }

        /// <summary>
        /// Builds per-node area reinforcement for floors and walls. The four built-in result types
        /// give upper and lower amounts in both directions. The two category graphs add the stirrup
        /// amount and the node id. Cut-line reinforcement is post-processed once after all
        /// surfaces.
        /// </summary>
        private void createAreaReinforcement(IList<SurfaceGraph> listBuiltIn, IList<SurfaceGraph> listAdditional, CaseResults dcRes, ResultType resultType)
        {
            var surfaceResultDictionaryBuiltIn = resultsToDictionary(listBuiltIn);
            var surfaceResultDictionaryAdditional = resultsToDictionary(listAdditional);
            foreach (var surfaceGuid in surfaceResultDictionaryBuiltIn.Keys)
            {
                var (item1, item2) = surfaceResultDictionaryBuiltIn[surfaceGuid];
                var surface = item1;
                if (surface != null)
                {
                    var face = ResultsHelper.GetFace(surface);
                    if (face != null)
                    {
                        var surfaceResults = item2;
                        if (surfaceResults.Any())
                        {
                            // Same axes as the area forces: the local X is kept and the local Z is
                            // flipped by the rotation about X.
                            var orientationTransform = Transform.Identity;

                            var orientation = surface.GetAnalyticalModel()?.GetLocalCoordinateSystem();
                            if (orientation != null)
                                orientationTransform = orientation;

                            // Rotate the transform
                            orientationTransform = orientationTransform * Transform.CreateRotation(XYZ.BasisX, Math.PI);

                            var valueTypes = new List<SurfaceResultType>();
                            valueTypes.Add(SurfaceResultType.SurfaceReinforceLongitudinalNegative);
                            valueTypes.Add(SurfaceResultType.SurfaceReinforceLongitudinalPositive);
                            valueTypes.Add(SurfaceResultType.SurfaceReinforceTransverseNegative);
                            valueTypes.Add(SurfaceResultType.SurfaceReinforceTransversePositive);

                            var valueLists = extractValues(surfaceResults, valueTypes, out var maxResultType);

                            // Positive results fill the lower layer fields (ASU, ASV) and negative
                            // results the upper layer fields (ASO, ASQ).
                            var ASUs = valueLists[SurfaceResultType.SurfaceReinforceLongitudinalPositive];
                            var ASVs = valueLists[SurfaceResultType.SurfaceReinforceTransversePositive];
                            var ASOs = valueLists[SurfaceResultType.SurfaceReinforceLongitudinalNegative];
                            var ASQs = valueLists[SurfaceResultType.SurfaceReinforceTransverseNegative];
                            var ASSs = new List<double>();
                            var nodeIds = new List<double>();

                            if (surfaceResultDictionaryAdditional.ContainsKey(surfaceGuid))
                            {
                                var (item1Add, item2Add) = surfaceResultDictionaryAdditional[surfaceGuid];
                                // Exactly two category graphs are needed, shear first and NodeId
                                // second, as requested in getAreaReinforcement. Otherwise stirrups
                                // read 0 and node ids read -1.
                                if (item2Add.Count == 2)
                                {
                                    ASSs = item2Add[0].Values.ToList();
                                    nodeIds = item2Add[1].Values.ToList();
                                }
                            }

                            // The positions come from the longest built-in list; the zero-filling
                            // done by extractValues keeps indexing the four lists by j within
                            // range.
                            var points = surfaceResults.First(e => e.ResultType == maxResultType).Points;

                            var areaReinforcements = new List<AreaReinforcement>();
                            for (int j = 0; j < points.Count; j++)
                            {
                                var result = new AreaReinforcement();
                                result.Guid = surfaceGuid;
                                result.LocalX = new Data.Vector(orientationTransform.BasisX.X, orientationTransform.BasisX.Y, orientationTransform.BasisX.Z);
                                result.LocalZ = new Data.Vector(orientationTransform.BasisZ.X, orientationTransform.BasisZ.Y, orientationTransform.BasisZ.Z);
                                result.NodeId = (j < nodeIds.Count ? (int)nodeIds[j] : -1);
                                result.Position = new BrareRio.Analysis.Data.Point(points[j].X, points[j].Y, points[j].Z);
                                result.LongitudinalUpperASO = ASOs[j];
                                result.TransverseUpperASQ = ASQs[j];
                                result.LongitudinalLowerASU = ASUs[j];
                                result.TransverseLowerASQ = ASVs[j];
                                // Points past the end of the shear list, or every point when it is
                                // absent, get a stirrup amount of 0.
                                result.TransverseStirrupASS = (j < ASSs.Count ? ASSs[j] : 0);

                                areaReinforcements.Add(result);
                            }

                            // Walls go to the wall reinforcement category; everything else is slab
                            // reinforcement.
                            createAreaReinforcementResult(areaReinforcements, surfaceGuid, face, dcRes, resultType,   surface is Wall
                                ? CategoryType.reinforcement_wall
                                : CategoryType.reinforcement_slab);

                            processCutLineReinforcementResult(areaReinforcements, surfaceGuid);
                        }
                    }
                }
            }

            postProcessCutLineReinforcementResults();
        }

        /// <summary>
        /// Groups graphs by element UniqueId and keeps their original order within each element.
        /// Graphs whose ElementId no longer resolves are dropped. For example, graphs [A:N, B:N,
        /// A:My] become {A: [N, My], B: [N]}. Every stored entry holds at least one graph.
        /// </summary>
        private Dictionary<string, (Element, IList<T>)> resultsToDictionary<T>(IList<T> resList) where T : BaseGraph
        {
            Dictionary<string, (Element, IList<T>)> dictionary = new Dictionary<string, (Element, IList<T>)>();
            foreach (var res in resList)
            {
                var member = Doc.GetElement(res.ElementId);
                if (member != null)
                {
                    if (!dictionary.TryGetValue(member.UniqueId, out var memberFromDictionary))
                    {
                        memberFromDictionary = (member, new List<T>());
                        dictionary.Add(member.UniqueId, memberFromDictionary);
                    }

                    // The tuple is a copy, but its list is the same object as the one stored in
                    // the dictionary, so adding through the copy updates the stored entry.
                    memberFromDictionary.Item2.Add(res);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Collects every node value of each requested type, in package order and multiplied by
        /// factor, then pads types that have no values with zeros.
        /// </summary>
        private Dictionary<SurfaceResultType, List<double>> extractValues(IList<SurfaceNodeResult> elementLoadcaseResults, List<SurfaceResultType> types, out SurfaceResultType maxType, double factor=(1.0))
        {
            var valueLists = new List<(SurfaceResultType, List<double>)>();

            foreach(var type in types)
            {
                // Node results hold one value each, so a type with five matching nodes yields five
                // values.
                var valuelist = elementLoadcaseResults.Where(e => e.ResultType == type).Select(e => e.Value * factor).ToList();
                valueLists.Add((type, valuelist));
            }

            SurfaceResultType mType;
            getMaxTypeFillEmpty(valueLists, out mType);
            Dictionary<SurfaceResultType, List<double>> ret = new Dictionary<SurfaceResultType, List<double>>();
            foreach (var valueList in valueLists)
            {
                ret.Add(valueList.Item1, valueList.Item2);
            }

            maxType = mType;
            return ret;
        }

        /// <summary>
        /// For surface graphs, only the first graph of each type is used; its Values list is scaled
        /// by factor.
        /// </summary>
        private Dictionary<SurfaceResultType, List<double>> extractValues(IList<SurfaceGraph> elementLoadcaseResults, List<SurfaceResultType> types, out SurfaceResultType maxType, double factor = (1.0))
        {
            var valueLists = new List<(SurfaceResultType, List<double>)>();

            foreach (var type in types)
            {
                // An element that has no graph of a type gets an empty list here, which
                // getMaxTypeFillEmpty fills with zeros.
                var elementResult = elementLoadcaseResults.Where(e => e.ResultType == type);
                var valuelist = !elementResult.Any()
                    ? new List<double>()
                    : elementResult.First()
                        .Values.Select(v => v * factor).ToList();
                valueLists.Add((type, valuelist));
            }

            SurfaceResultType mType;
            getMaxTypeFillEmpty(valueLists, out mType);
            Dictionary<SurfaceResultType, List<double>> ret = new Dictionary<SurfaceResultType, List<double>>();
            foreach (var valueList in valueLists)
            {
                ret.Add(valueList.Item1, valueList.Item2);
            }

            maxType = mType;
            return ret;
        }

        /// <summary>
        /// Same as the surface-node variant, for bar node reactions: one scaled value per matching
        /// result.
        /// </summary>
        private Dictionary<LinearResultType, List<double>> extractValues(IList<BarNodeResult> elementLoadcaseResults, List<LinearResultType> types, out LinearResultType maxType, double factor = (1.0))
        {
            var valueLists = new List<(LinearResultType, List<double>)>();

            foreach (var type in types)
            {
                var valuelist = elementLoadcaseResults.Where(e => e.ResultType == type).Select(e => e.Value * factor).ToList();
                valueLists.Add((type, valuelist));
            }

            LinearResultType mType;
            getMaxTypeFillEmpty(valueLists, out mType);
            Dictionary<LinearResultType, List<double>> ret = new Dictionary<LinearResultType, List<double>>();
            foreach (var valueList in valueLists)
            {
                ret.Add(valueList.Item1, valueList.Item2);
            }

            maxType = mType;
            return ret;
        }

        /// <summary>
        /// For line graphs, only the first graph of each type is used, reading the V value of each
        /// of its points.
        /// </summary>
        private Dictionary<LinearResultType, List<double>> extractValues(IList<LineGraph> elementLoadcaseResults, List<LinearResultType> types, out LinearResultType maxType, double factor = (1.0))
        {
            var valueLists = new List<(LinearResultType, List<double>)>();

            foreach (var type in types)
            {
                var elementResult = elementLoadcaseResults.Where(e => e.ResultType == type);
                var valuelist = !elementResult.Any()
                    ? new List<double>()
                    : elementResult.First()
                        .Points.Select(v => v.V * factor).ToList();
                valueLists.Add((type, valuelist));
            }

            LinearResultType mType;
            getMaxTypeFillEmpty(valueLists, out mType);
            Dictionary<LinearResultType, List<double>> ret = new Dictionary<LinearResultType, List<double>>();
            foreach (var valueList in valueLists)
            {
                ret.Add(valueList.Item1, valueList.Item2);
            }

            maxType = mType;
            return ret;
        }

        /// <summary>
        /// Finds the type with the most values and fills every empty list with that many zeros.
        /// Ties go to the earliest type because the comparison is strict. Non-empty shorter lists
        /// are left unchanged. With counts [5, 0, 5, 3] the first type is chosen, the second gets
        /// five zeros and the fourth keeps 3.
        /// </summary>
        private void getMaxTypeFillEmpty(List<(LinearResultType, List<double>)> valueLists, out LinearResultType maxType)
        {
            int max = 0;
            // This type is returned when every list is empty; it need not be among the requested
            // types.
            var typeOfMax = LinearResultType.BarForceReactionN; // need to default to something
            foreach (var valueList in valueLists)
            {
                if (valueList.Item2.Count > max)
                {
                    max = valueList.Item2.Count;
                    typeOfMax = valueList.Item1;
                }
            }

            foreach (var valueList in valueLists)
            {
                if (valueList.Item2.Count == 0)
                {
                    for (int i = 0; i < max; i++)
                    {
                        // The lists are changed in place; the tuples hold the same list objects
                        // that extractValues then puts into its dictionary.
                        valueList.Item2.Add(0);
                    }
                }
            }

            maxType = typeOfMax;
        }

        /// <summary>
        /// Surface counterpart of the linear version: it picks the first longest list and
        /// zero-fills empty ones. SurfaceFreeNx is returned when every list is empty.
        /// </summary>
        private void getMaxTypeFillEmpty(List<(SurfaceResultType, List<double>)> valueLists, out SurfaceResultType maxType)
        {
            int max = 0;
            var typeOfMax = SurfaceResultType.SurfaceFreeNx; // need to set something
            foreach (var valueList in valueLists)
            {
                if (valueList.Item2.Count > max)
                {
                    max = valueList.Item2.Count;
                    typeOfMax = valueList.Item1;
                }
            }

            foreach (var valueList in valueLists)
            {
                if (valueList.Item2.Count == 0)
                {
                    for (int i = 0; i < max; i++)
                    {
                        // For example, with a longest list of 4 values, an empty type becomes [0,
                        // 0, 0, 0].
                        valueList.Item2.Add(0);
                    }
                }
            }

            maxType = typeOfMax;
        }
    }
}
