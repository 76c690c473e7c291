/*
 * Reads finite element results from a results database file and writes them into the Revit
 * document as analysis results packages. ImportResults binds a new importer to a document and
 * calls import. import lists each system's database and reads its load and design cases, then
 * shows a selection dialog and keeps only the selections that map to known cases.
 * importAndCreateResultPackage creates builders (one mesh package, one static package and one
 * reinforcement package per design case) and fills them from the open database through the read
 * and create methods. Those methods group records by case and element Guid. All packages are
 * finished in one transaction, and OnTriggerResultImport is raised with the active view.
 * DecodeAnalysisInfo parses the stored package type text back, while example and its helpers build
 * a separate sample package from fixed values.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ResultsBuilder;
using Autodesk.Revit.DB.ResultsBuilder.Storage;
using Autodesk.Revit.DB.Structure;

using BrareRio.Analysis.Data;
using BrareRio.Analysis.Data.Info;
using BrareRio.DB;
using BrareRio.Utils;

using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using LoadCase = Autodesk.Revit.DB.Structure.LoadCase;
using AreaReinforcement = BrareRio.Analysis.Data.AreaReinforcement;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Analysis
{
    /// <summary>
    /// ImportResults creates one instance per call, so _doc and the builders made during an import
    /// belong to that single run.
    /// </summary>
    public class ResultsImporter
    {
        /// <summary>
        /// Static, so subscribers receive notifications raised by any importer instance; it fires
        /// once after a package set has been finished, carrying the view that was active then.
        /// </summary>
        public static event EventHandler<TriggerResultVisualisationEventArgs> OnTriggerResultImport;
        /// <summary>
        /// Copies the delegate into a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null to invoke; with no subscribers nothing happens.
        /// </summary>
        private void raiseTriggerResVisEvent(View view)
        {
            EventHandler<TriggerResultVisualisationEventArgs> triggerResultImport = OnTriggerResultImport;
            if (triggerResultImport == null)
                return;

            var imExPara = new TriggerResultVisualisationEventArgs(view);
            // The importer instance is passed as sender even though the event itself is static.
            triggerResultImport(this, imExPara);
        }

        /// <summary>
        /// Document that every element lookup, collector, results access and transaction targets;
        /// ImportResults sets it through the object initializer before import runs.
        /// </summary>
        private Document _doc;

        /// <summary>
        /// Returns true whenever import finishes, including its quiet exits for no database or a
        /// cancelled dialog. Any exception from the dialog, the database or the Revit API is caught
        /// and becomes false; if it is thrown before the finishing transaction, no package of that
        /// run has been finished.
        /// </summary>
        public static bool ImportResults(Document doc)
        {
            // Each call gets a fresh importer bound to the given document.
            var importer = new ResultsImporter { _doc = doc };
            try
            {
                importer.import();
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Returns without writing when the document has no databases, when the dialog is not
        /// confirmed with true, or when the package name or selected index is unusable. Otherwise
        /// it writes one package set for the chosen system and then raises the visualisation event.
        /// </summary>
        private void import()
        {
            // Map from system name to database path. Its enumeration order ties dialog indexes to
            // paths, because Systems, the four case lists below and ElementAt all walk this same
            // map.
            var resultsPathOfCdb = ResultsVisualiser.GetNamePathMapOfExistingCdbs(_doc);
            if (!resultsPathOfCdb.Any())
                return;

            var data = new ResultsImportDlgData();
            data.Systems = resultsPathOfCdb.Keys.ToList();
            // The default package name is the document file name without extension. For a document
            // that has never been saved, PathName is empty, so the name is empty and fails the
            // check after the dialog.
            data.ResultPackName = System.IO.Path.GetFileNameWithoutExtension(_doc.PathName);

            // Four lists run parallel to the systems. The dictionaries map case numbers to titles
            // (load cases also to their Revit LoadCase element id), and the Info lists hold the
            // same number and title pairs in the form the dialog displays.
            var loadcaseDicts = new List<Dictionary<int, (string Title, ElementId ElementId)>>();
            var designcaseDicts = new List<Dictionary<int, string>>();
            var loadcaseInfo = new List<List<(int Nr, string Name)>>();
            var designcaseInfo = new List<List<(int Nr, string Name)>>();
            // Systems whose cases could not be read add empty entries to the four lists. Each list
            // holds one entry per system, in map order.
            foreach (var resPair in resultsPathOfCdb)
            {
                // readCases returns false with null outputs on failure, so the else branch adds
                // empty containers instead of nulls and the index alignment holds.
                if (readCases(resPair.Value, out var lcDict, out var dcDict))
                {
                    loadcaseDicts.Add(lcDict);
                    var items = new List<(int, string)>();
                    // Dialog rows keep the dictionary's order and show the full coded title, for
                    // example (3, "3: Dead").
                    foreach (var item in lcDict)
                        items.Add((item.Key, item.Value.Title));
                    loadcaseInfo.Add(items);

                    designcaseDicts.Add(dcDict);
                    var dcItems = new List<(int, string)>();
                    foreach (var item in dcDict)
                        dcItems.Add((item.Key, item.Value));
                    designcaseInfo.Add(dcItems);
                }
                else
                {
                    loadcaseDicts.Add(new Dictionary<int, (string Title, ElementId ElementId)>());
                    loadcaseInfo.Add(new List<(int Nr, string Name)>());
                    designcaseDicts.Add(new Dictionary<int, string>());
                    designcaseInfo.Add(new List<(int Nr, string Name)>());
                }
            }

            var dlg = new ResultsImportDlg(data, loadcaseInfo, designcaseInfo);
            var dr = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true continues; closing the
            // window yields false or null and aborts.
            if (!(dr.HasValue && dr.Value))
                return;
            // Guards the index before ElementAt and the list indexing below. A SelectedSystemIndex
            // of -1 (nothing chosen), or one at or past the map size, stops here, as does a blank
            // package name.
            if (string.IsNullOrWhiteSpace(data.ResultPackName) || data.SelectedSystemIndex < 0 || data.SelectedSystemIndex >= resultsPathOfCdb.Count)
                return;

            // ElementAt walks the map in the same order used to fill Systems, so index 1 resolves
            // to the second listed system and its database path.
            var systemPath = resultsPathOfCdb.ElementAt(data.SelectedSystemIndex);
            var systemName = systemPath.Key;
            var cdbFile = systemPath.Value;
            var mesh = data.ImportMesh;
            var selectedLoadcases = dlg.GetSelectedLoadcases();
            // Uses the same index into the lists built above; a system whose cases could not be
            // read has an empty map here, so none of its load cases pass.
            var selectedLoadcasesMap = loadcaseDicts[data.SelectedSystemIndex];
            var loadcases = new Dictionary<int, (string Title, ElementId ElementId)>();
            // Numbers returned by the dialog that are not in the chosen system's map are dropped
            // by TryGetValue instead of failing later.
            foreach (var lc in selectedLoadcases)
                if (selectedLoadcasesMap.TryGetValue(lc, out var loadcase))
                    loadcases.Add(lc, loadcase);
            var selectedDesigncases = dlg.GetSelectedDesigncases();
            var designcaseMap = designcaseDicts[data.SelectedSystemIndex];
            var designcases = new Dictionary<int, string>();
            // Design cases are filtered the same way, so only ids read from this system's database
            // reach the package builders.
            foreach (var dc in selectedDesigncases)
                if (designcaseMap.TryGetValue(dc, out var designcase))
                    designcases.Add(dc, designcase);

            // The packages are created and finished before the event fires, so listeners asked to
            // visualise the view find the new packages already committed.
            importAndCreateResultPackage(cdbFile, systemName, mesh, loadcases, designcases);
            raiseTriggerResVisEvent(_doc.ActiveView);
        }

        /// <summary>
        /// Both outputs are set together: the two dictionaries on success, or two nulls when the
        /// file is missing, cannot be opened, or anything throws. Load case ids come from the
        /// database, but a load case is kept only if a Revit LoadCase element has the same Number,
        /// which supplies its title and element id.
        /// </summary>
        private bool readCases(string cdbFile, out Dictionary<int, (string Title, ElementId ElementId)> lcDict, out Dictionary<int, string> dcDict)
        {
            var b = true;
            var loadcaseDict = new Dictionary<int, (string Title, ElementId ElementId)>();
            var designcaseDict = new Dictionary<int, string>();
            try
            {
                // Ids of load cases present in the results; afterwards it serves only as a filter
                // against the document's LoadCase elements.
                var loadcases = new HashSet<int>();
                using (var dblogger = new FileCdb())
                {
                    // File.Exists is checked first, so a missing path becomes a false return
                    // without calling open. Any CdbError other than NONE also gives false.
                    if (File.Exists(cdbFile) && dblogger.open(cdbFile) == CdbError.NONE)
                    {
                        using (var model = new AnalysisModel(dblogger.Index))
                        {
                            var reader = model.Result;
                            var lcInfo = reader.GetLoadCases();
                            var dcInfo = reader.GetDesignCases();
                            foreach (var lc in lcInfo)
                                if (!loadcases.Contains(lc.Id))
                                    loadcases.Add(lc.Id);
                            // Design cases are keyed by id, keeping the first occurrence. The
                            // stored value is already coded as "id: title" from
                            // ResultsDisplayWorker.GetDesignCaseTitle; for example, id 2 titled
                            // ULS becomes "2: ULS", which decodeDesigncase can split back.
                            foreach (var dc in dcInfo)
                                if (!designcaseDict.ContainsKey(dc.Id))
                                    designcaseDict.Add(dc.Id, codeDesignCase(dc.Id, ResultsDisplayWorker.GetDesignCaseTitle(dc.Id, dc.Name)));
                        }
                    }
                    else
                    {
                        // The collector below still runs after a failed open, but with no database
                        // ids it adds nothing, and the false flag discards the result anyway.
                        b = false;
                    }
                }

                //names of load cases from revit elements
                var collector = new FilteredElementCollector(_doc);
                // Every LoadCase element in the document is checked against the database ids by
                // its Number. A database case numbered 3 appears only if some LoadCase has Number
                // 3, and its title becomes "Number: Name", for example "3: Dead".
                var loadCases = collector.OfClass(typeof(LoadCase)).ToElements();
                foreach (var lc in loadCases)
                    if (lc is LoadCase loadCase && !loadcaseDict.ContainsKey(loadCase.Number) && loadcases.Contains(loadCase.Number))
                        loadcaseDict.Add(loadCase.Number, (loadCase.Number + ": " + loadCase.Name, loadCase.Id));
            }
            catch (Exception )
            {
                b = false;
            }

            // Outputs are assigned on both paths because C# requires out parameters to be set
            // before returning.
            if (b)
            {
                lcDict = loadcaseDict;
                dcDict = designcaseDict;
            }
            else
            {
                lcDict = null;
                dcDict = null;
            }
            return b;
        }

        /// <summary>
        /// Works in three fixed stages: create the builders, fill them while the database is open,
        /// then finish them inside one transaction. A mesh builder exists only when importMesh is
        /// set, a static builder only when any load case is selected, and one reinforcement builder
        /// per selected design case.
        /// </summary>
        private void importAndCreateResultPackage(string file, string modelName, bool importMesh, Dictionary<int, (string Title, ElementId ElementId)> loadcaseMap, Dictionary<int, string> designcaseMap)
        {
            // One GUID string names every package from this import, so the mesh, static and
            // reinforcement packages share a name while each gets its own package Guid in the
            // create methods. The same time stamp goes into all of them.
            var nameGuid = Guid.NewGuid().ToString();
            var time = DateTimeOffset.Now;
            var rvtResBuilderMesh = importMesh ? this.createPackBuilderMesh(nameGuid, modelName, time) : null;
            var rvtResBuilderStatic = loadcaseMap.Any() ? this.createPackBuilderStatic(nameGuid, modelName, time, importMesh) : null;
            var rvtResBuilderReinforcement = designcaseMap.Any() ? createPackBuilderReinforcement(nameGuid, modelName, time, designcaseMap, importMesh) : null;

            using (var dblogger = new FileCdb())
            {
                // When the database cannot be opened, reading is skipped but the builders are
                // still finished below, so those packages carry their definitions and metadata
                // without values.
                if (File.Exists(file) && dblogger.open(file) == CdbError.NONE)
                {
                    using (var model = new AnalysisModel(dblogger.Index))
                    {
                        var projSettings = new FeaxProjectCommonSettings();
                        // Project settings are read from the document to supply the coordinate
                        // system type the system converter is built with.
                        projSettings.ReadFromDocument(_doc);

                        var system = new BrarerioSystem(dblogger);
                        var systemConverter = system.CreateSystemConverter(_doc, projSettings.CoordinateSystemType);
                        // Uses the converter's cdb-to-Revit transform, or Identity when it has
                        // none. The model receives it as BasisX, BasisY, BasisZ and Origin, each
                        // as an x, y, z array, before any reader is taken, so every read below
                        // runs with it set.
                        var cdbToRvtTrans = (systemConverter as SystemConverter).TransformFromCdb ?? Transform.Identity;
                        model.SetTransformation(
                            new[] { cdbToRvtTrans.BasisX.X, cdbToRvtTrans.BasisX.Y, cdbToRvtTrans.BasisX.Z },
                            new[] { cdbToRvtTrans.BasisY.X, cdbToRvtTrans.BasisY.Y, cdbToRvtTrans.BasisY.Z },
                            new[] { cdbToRvtTrans.BasisZ.X, cdbToRvtTrans.BasisZ.Y, cdbToRvtTrans.BasisZ.Z },
                            new[] { cdbToRvtTrans.Origin.X, cdbToRvtTrans.Origin.Y, cdbToRvtTrans.Origin.Z });

                        // The result reader supplies load case and design case values, and the
                        // data reader supplies the structural area geometry used for the mesh.
                        var resultsReader = model.Result;
                        var dataReader = model.Data;

                        if (rvtResBuilderMesh != null)
                            this.readResultsMesh(rvtResBuilderMesh, dataReader);
                        if (rvtResBuilderStatic != null)
                            this.readResultsStatic(rvtResBuilderStatic, resultsReader, loadcaseMap, importMesh);
                        if (rvtResBuilderReinforcement != null)
                        {
                            // Each design case id is paired with its own builder, so every
                            // reinforcement package receives only that case's values.
                            foreach (var designcase in rvtResBuilderReinforcement)
                                this.readResultsReinforcement(designcase.Value, resultsReader, designcase.Key, importMesh);
                        }
                    }
                }
            }

            // Finish is called for every builder inside a single transaction named Creating Result
            // Package. This runs after the using block has closed the database.
            using (var transaction = new Transaction(_doc))
            {
                transaction.Start("Creating Result Package");
                if (rvtResBuilderMesh != null)
                    rvtResBuilderMesh.Finish();
                if (rvtResBuilderStatic != null)
                    rvtResBuilderStatic.Finish();
                if (rvtResBuilderReinforcement != null)
                {
                    foreach (var designcase in rvtResBuilderReinforcement)
                        designcase.Value.Finish();
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Multiplex package for the finite element mesh, with no load case. It declares NodeId
        /// plus eight Quad measurements whose names match the eight lists createFeMesh writes; all
        /// are declared before any value is set.
        /// </summary>
        private ResultsPackageBuilder createPackBuilderMesh(string nameGuid, string modelName, DateTimeOffset time)
        {
            var resultsAccess = ResultsAccess.CreateResultsAccess(_doc);
            var resultsPackageBuilder = resultsAccess.CreateResultsPackage(Guid.NewGuid(), nameGuid, UnitsSystem.Imperial, ResultsPackageTypes.MultiplexPackage);
            // The analysis info is the bare enum name, which DecodeAnalysisInfo recognises
            // directly through its first Enum.TryParse.
            setPackBuilderInfos(resultsPackageBuilder, modelName, time, ResultPackageType.Mesh.ToString(), "Mesh", "Mesh");

            resultsPackageBuilder.AddMeasurement("NodeId", MeasurementResultType.Vectorial, UnitType.UT_Length, DisplayUnitType.DUT_METERS, MeasurementDependencyType.Dependent);
            resultsPackageBuilder.AddMeasurement("Quad11", MeasurementResultType.Vectorial, UnitType.UT_Length, DisplayUnitType.DUT_METERS, MeasurementDependencyType.Dependent);
            resultsPackageBuilder.AddMeasurement("Quad21", MeasurementResultType.Vectorial, UnitType.UT_Length, DisplayUnitType.DUT_METERS, MeasurementDependencyType.Dependent);
            resultsPackageBuilder.AddMeasurement("Quad31", MeasurementResultType.Vectorial, UnitType.UT_Length, DisplayUnitType.DUT_METERS, MeasurementDependencyType.Dependent);
            resultsPackageBuilder.AddMeasurement("Quad41", MeasurementResultType.Vectorial, UnitType.UT_Length, DisplayUnitType.DUT_METERS, MeasurementDependencyType.Dependent);
            resultsPackageBuilder.AddMeasurement("Quad12", MeasurementResultType.Vectorial, UnitType.UT_Length, DisplayUnitType.DUT_METERS, MeasurementDependencyType.Dependent);
            resultsPackageBuilder.AddMeasurement("Quad22", MeasurementResultType.Vectorial, UnitType.UT_Length, DisplayUnitType.DUT_METERS, MeasurementDependencyType.Dependent);
            resultsPackageBuilder.AddMeasurement("Quad32", MeasurementResultType.Vectorial, UnitType.UT_Length, DisplayUnitType.DUT_METERS, MeasurementDependencyType.Dependent);
            resultsPackageBuilder.AddMeasurement("Quad42", MeasurementResultType.Vectorial, UnitType.UT_Length, DisplayUnitType.DUT_METERS, MeasurementDependencyType.Dependent);

            return resultsPackageBuilder;
        }

        /// <summary>
        /// SimpleLoadCasePackage for member, area and support forces, whose values are later keyed
        /// by the Revit LoadCase element ids. NodeId is declared only with the mesh, matching
        /// createAreaResults, which writes NodeId only in that case.
        /// </summary>
        private ResultsPackageBuilder createPackBuilderStatic(string nameGuid, string modelName, DateTimeOffset time, bool importMesh)
        {
            var resultsAccess = ResultsAccess.CreateResultsAccess(_doc);
            var resultsPackageBuilder = resultsAccess.CreateResultsPackage(Guid.NewGuid(), nameGuid, UnitsSystem.Imperial, ResultsPackageTypes.SimpleLoadCasePackage);
            setPackBuilderInfos(resultsPackageBuilder, modelName, time, ResultPackageType.Static.ToString(), "Static", "Static");

            if (importMesh)
                resultsPackageBuilder.AddMeasurement("NodeId", MeasurementResultType.Vectorial, UnitType.UT_Length, DisplayUnitType.DUT_METERS, MeasurementDependencyType.Independent);

            return resultsPackageBuilder;
        }

        /// <summary>
        /// One multiplex package per design case, keyed by design case id, with all of them sharing
        /// nameGuid and time. Analysis info is coded as "Reinforcement - id: title": key 2 with
        /// value "2: ULS" gives "Reinforcement - 2: ULS", which DecodeAnalysisInfo turns back into
        /// Reinforcement, 2 and ULS.
        /// </summary>
        private Dictionary<int, ResultsPackageBuilder> createPackBuilderReinforcement(string nameGuid, string modelName, DateTimeOffset time, Dictionary<int, string> designcaseMap, bool importMesh)
        {
            var resDict = new Dictionary<int, ResultsPackageBuilder>();

            foreach (var designcase in designcaseMap)
            {
                var resultsAccess = ResultsAccess.CreateResultsAccess(_doc);
                var resultsPackageBuilder = resultsAccess.CreateResultsPackage(Guid.NewGuid(), nameGuid, UnitsSystem.Imperial, ResultsPackageTypes.MultiplexPackage);
                setPackBuilderInfos(resultsPackageBuilder, modelName, time, codeDesigncaseResPack(designcase.Value), "Reinforcement: " + designcase.Key, "Required reinforcement");

                // These names must equal the strings passed to SetArbitraryResult by the design,
                // beam, column and area reinforcement writers, which look the measurements up by
                // exactly these texts.
                resultsPackageBuilder.AddMeasurement("beam_LongitudinalLateral", MeasurementResultType.Scalar, UnitType.UT_Area, DisplayUnitType.DUT_SQUARE_CENTIMETERS, MeasurementDependencyType.Dependent);
                resultsPackageBuilder.AddMeasurement("beam_Shear", MeasurementResultType.Scalar, UnitType.UT_Area, DisplayUnitType.DUT_SQUARE_CENTIMETERS, MeasurementDependencyType.Dependent);
                resultsPackageBuilder.AddMeasurement("beam_ShearFlange", MeasurementResultType.Scalar, UnitType.UT_Area, DisplayUnitType.DUT_SQUARE_CENTIMETERS, MeasurementDependencyType.Dependent);
                resultsPackageBuilder.AddMeasurement("column_Longitudinal", MeasurementResultType.Scalar, UnitType.UT_Area, DisplayUnitType.DUT_SQUARE_CENTIMETERS, MeasurementDependencyType.Dependent);
                resultsPackageBuilder.AddMeasurement("column_Constructive", MeasurementResultType.Scalar, UnitType.UT_Area, DisplayUnitType.DUT_SQUARE_CENTIMETERS, MeasurementDependencyType.Dependent);
                resultsPackageBuilder.AddMeasurement("column_Shear", MeasurementResultType.Scalar, UnitType.UT_Area, DisplayUnitType.DUT_SQUARE_CENTIMETERS, MeasurementDependencyType.Dependent);
                resultsPackageBuilder.AddMeasurement("area_Shear", MeasurementResultType.Vectorial, UnitType.UT_Area, DisplayUnitType.DUT_SQUARE_CENTIMETERS, MeasurementDependencyType.Dependent);
                // NodeId is declared only when the mesh is imported, matching
                // createAreaReinforcement, which writes it under the same condition.
                if (importMesh)
                    resultsPackageBuilder.AddMeasurement("NodeId", MeasurementResultType.Vectorial, UnitType.UT_Length, DisplayUnitType.DUT_METERS, MeasurementDependencyType.Dependent);

                resDict.Add(designcase.Key, resultsPackageBuilder);
            }

            return resDict;
        }
        
        /// <summary>
        /// Writes the same provider metadata to every package; only codedType and the two labels
        /// vary. codedType goes into AnalysisInfo, the field DecodeAnalysisInfo reads back, and the
        /// creation time is the shared local time value itself.
        /// </summary>
        private static void setPackBuilderInfos(ResultsPackageBuilder rvtResBuilder, string modelName, DateTimeOffset time, string codedType, string typeShort, string typeLong)
        {
            rvtResBuilder.SetModelName(modelName);
            rvtResBuilder.SetModelInfo("model info here");
            rvtResBuilder.SetProviderName("BrareRio");
            rvtResBuilder.SetDescription(typeLong + " calculated with BrareRio FEA");
            // The analysis name is the UTC short date and long time followed by typeShort.
            // Packages from one import therefore share the time part and differ only in the label,
            // for example ending in Static or in Reinforcement: 2.
            rvtResBuilder.SetAnalysisName("BrareRio " + time.UtcDateTime.ToShortDateString() + " - " + time.UtcDateTime.ToLongTimeString() + " " + typeShort);
            rvtResBuilder.SetAnalysisInfo(codedType);
            rvtResBuilder.SetVendorId("BrareRio");
            rvtResBuilder.SetVendorDescription("BrareRio Finite Element Analysis");
            rvtResBuilder.SetCreationTime(time);
        }

        /// <summary>
        /// Prefixes an already coded design case with the Reinforcement enum name and " - ", the
        /// separator DecodeAnalysisInfo splits on.
        /// </summary>
        private static string codeDesigncaseResPack(string designcaseString)
        {
            return ResultPackageType.Reinforcement.ToString() + " - " + designcaseString;
        }

        /// <summary>
        /// Joins id and title as "id: title"; for example, 4 and "SLS" give "4: SLS".
        /// </summary>
        private static string codeDesignCase(int id, string title)
        {
            return id.ToString() + ": " + title;
        }

        /// <summary>
        /// Inverse of codeDesignCase. It splits on every ':' and needs exactly two parts with an
        /// integer first; for example, " 4: SLS " gives 4 and SLS. A title that itself contains ':'
        /// gives three parts and fails, and on failure id stays -1 and title empty.
        /// </summary>
        private static bool decodeDesigncase(string codedDesigncase, out int id, out string title)
        {
            id = -1;
            title = "";

            var parts = codedDesigncase.Trim().Split(new[] { ':' });
            if (parts.Length != 2)
                return false;

            if (int.TryParse(parts[0].Trim(), out var number))
            {
                id = number;
                title = parts[1].Trim();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads back the AnalysisInfo text written by setPackBuilderInfos. A bare enum name such
        /// as Static or Mesh returns that type with designcaseId -1 and an empty title. Otherwise
        /// the text must split into an enum name and a coded design case, so "Reinforcement - 2:
        /// ULS" returns Reinforcement, 2 and ULS; anything else yields Unknown.
        /// </summary>
        public static ResultPackageType DecodeAnalysisInfo(string analysisInfo, out int designcaseId, out string designcaseTitle)
        {
            designcaseId = -1;
            designcaseTitle = "";

            // Enum.TryParse also accepts an integer string, so purely numeric info text parses as
            // that enum value here.
            if (Enum.TryParse(analysisInfo, out ResultPackageType type))
                return type;

            // Splits on every '-', so " - " must be the only hyphen. A title containing '-' or a
            // negative id such as "-1: X" produces more than two parts and gives Unknown.
            var parts = analysisInfo.Trim().Split(new[] { '-' });
            if (parts.Length != 2)
                return ResultPackageType.Unknown;

            if (Enum.TryParse(parts[0].Trim(), out ResultPackageType typeMix) && decodeDesigncase(parts[1].Trim(), out var id, out var title))
            {
                designcaseId = id;
                designcaseTitle = title;
                return typeMix;
            }

            return ResultPackageType.Unknown;
        }

        /// <summary>
        /// Reads the structural area records (points, node ids and element index arrays) from the
        /// data reader and hands them to createMesh; no load case is involved.
        /// </summary>
        private void readResultsMesh(ResultsPackageBuilder rvtResBuilder, AnalysisDataReader dataReader)
        {
            var areaInfos = dataReader.GetStructuralAreaInfos();

            this.createMesh(rvtResBuilder, areaInfos);
        }

        /// <summary>
        /// Queries all four result kinds for the selected load case numbers: beams and columns at
        /// global locations, areas as shell results, and supports as reaction forces. Beams and
        /// columns share createMemberResults and therefore the same bar format.
        /// </summary>
        private void readResultsStatic(ResultsPackageBuilder rvtResBuilder, AnalysisResultReader resultsReader, Dictionary<int, (string Title, ElementId ElementId)> loadcases, bool importMesh)
        {
            // The keys are database case numbers; the matching Revit LoadCase ids from the map are
            // applied only when values are written.
            var beamResults = resultsReader.GetBeamResults(loadcases.Keys, Locations.Global);
            var columnResults = resultsReader.GetColumnResults(loadcases.Keys, Locations.Global);
            var areaResults = resultsReader.GetAreaResults(loadcases.Keys, AreaResultType.Shell);
            var supportResults = resultsReader.GetSupportForces(loadcases.Keys, ForceType.Reaction);

            this.createMemberResults(rvtResBuilder, beamResults, loadcases);
            this.createMemberResults(rvtResBuilder, columnResults, loadcases);
            createAreaResults(rvtResBuilder, areaResults, loadcases, importMesh);
            this.createSupportResults(rvtResBuilder, supportResults, loadcases);
        }

        /// <summary>
        /// Passes the design case id as a one-element case list to each reinforcement query. Order
        /// matters here: createDesignReinforcement runs before createBeamReinforcement so the
        /// elements it fills are recorded in alreadySetElements and the beam values do not replace
        /// them.
        /// </summary>
        private void readResultsReinforcement(ResultsPackageBuilder rvtResBuilder, AnalysisResultReader resultsReader, int designCase, bool importMesh)
        {
            var alreadySetElements = new HashSet<ElementId>(); //to remember already set elements of higher precedence
            var loadcases = new List<int>() { designCase };
            var desEleRes = resultsReader.GetDesignElementReinforcement(loadcases);
            var beamRes = resultsReader.GetBeamReinforcement(loadcases);
            var colRes = resultsReader.GetColumnReinforcement(loadcases);
            var areaRes = resultsReader.GetAreaReinforcement(loadcases);

            this.createDesignReinforcement(rvtResBuilder, desEleRes, alreadySetElements);
            this.createBeamReinforcement(rvtResBuilder, beamRes, alreadySetElements);
            this.createColumnReinforcement(rvtResBuilder,  colRes);
            this.createAreaReinforcement(rvtResBuilder, areaRes, importMesh);
        }

        /// <summary>
        /// Dedupes areas by Guid, keeping the first record for each, then resolves each Guid in the
        /// document. Areas with no matching element are skipped.
        /// </summary>
        private void createMesh(ResultsPackageBuilder rvtResBuilder, List<StructuralArea> areaInfos)
        {
            var dict = new Dictionary<string, StructuralArea>();
            foreach (var areaInfo in areaInfos)
                if (!dict.ContainsKey(areaInfo.Guid))
                    dict.Add(areaInfo.Guid, areaInfo);
            foreach (var guid in dict.Keys)
            {
                // GetElement with a string argument looks the element up by its unique id.
                var currentElement = _doc.GetElement(guid);
                if (currentElement != null)
                    createFeMesh(currentElement, rvtResBuilder, dict[guid]);
            }
        }

        /// <summary>
        /// Writes one mesh element: point coordinates, node ids and element connectivity, each as a
        /// result array with no load case. Connectivity is split into eight Quad lists as long as
        /// the point list. Quad11 to Quad41 hold the corners of the first Points.Count elements and
        /// Quad12 to Quad42 those of the next Points.Count, so elements beyond twice the point
        /// count are not stored.
        /// </summary>
        private void createFeMesh(Element element, ResultsPackageBuilder rvtResBuilder, StructuralArea areaInfo)
        {
            rvtResBuilder.SetSurfaceResult(element.Id, null, DomainResultType.Location_X, areaInfo.Points.Select(p => p.X));
            rvtResBuilder.SetSurfaceResult(element.Id, null, DomainResultType.Location_Y, areaInfo.Points.Select(p => p.Y));
            rvtResBuilder.SetSurfaceResult(element.Id, null, DomainResultType.Location_Z, areaInfo.Points.Select(p => p.Z));
            // Node ids are cast to double because arbitrary results take sequences of double.
            rvtResBuilder.SetArbitraryResult(element.Id, null, "NodeId", areaInfo.NodeIds.Select(p => (double)p));

            // quads[0] to quads[3] hold corners 1 to 4 of the first group and quads[4] to quads[7]
            // those of the second; the index vs*4+i selects the list.
            var quads = new List<List<double>>();
            for (int i = 0; i < 4 * 2; i++)
                quads.Add(new List<double>());

            // Example with 3 points and 4 elements: xi 0 to 2 place elements 0 to 2 in the first
            // group, xi 3 places element 3 in the second, and xi 4 and 5 pad the second group with
            // -1. Every list ends with exactly 3 entries.
            for (int xi = 0; xi < 2 * areaInfo.Points.Count; xi++)
            {
                var vs = 0;
                if (xi >= areaInfo.Points.Count)
                    vs = 1;

                if (xi < areaInfo.Indices.Count)
                {
                    var qs = areaInfo.Indices[xi];
                    for (int i = 0; i < 4; i++)
                    {
                        var quad = quads[vs * 4 + i];
                        // An element with fewer than four indices, such as a triangle with three,
                        // gets -1 in the missing corner slot.
                        if (i < qs.Length)
                            quad.Add(qs[i]);
                        else
                            quad.Add(-1);
                    }
                }
                else
                {
                    // Past the last element the group is padded with -1, so all eight lists stay
                    // as long as the point list.
                    for (int i = vs * 4; i < (vs + 1) * 4; i++)
                        quads[i].Add(-1);
                }
            }

            rvtResBuilder.SetArbitraryResult(element.Id, null, "Quad11", quads[0]);
            rvtResBuilder.SetArbitraryResult(element.Id, null, "Quad21", quads[1]);
            rvtResBuilder.SetArbitraryResult(element.Id, null, "Quad31", quads[2]);
            rvtResBuilder.SetArbitraryResult(element.Id, null, "Quad41", quads[3]);
            rvtResBuilder.SetArbitraryResult(element.Id, null, "Quad12", quads[4]);
            rvtResBuilder.SetArbitraryResult(element.Id, null, "Quad22", quads[5]);
            rvtResBuilder.SetArbitraryResult(element.Id, null, "Quad32", quads[6]);
            rvtResBuilder.SetArbitraryResult(element.Id, null, "Quad42", quads[7]);
        }

        /// <summary>
        /// Writes BarResultsByPoints per element and selected load case, keyed by the Revit
        /// LoadCase element id from the map. Station positions are Xi times the analytical curve
        /// length, passed through Units.ft2m. Elements missing from the document or without an
        /// analytical curve are skipped, and the method is generic so beam and column results share
        /// it.
        /// </summary>
        private void createMemberResults<T>(ResultsPackageBuilder rvtResBuilder, List<T> memberResults, Dictionary<int, (string Title, ElementId ElementId)> loadcases) where T : MemberResults
        {
            // Every force and moment is multiplied by 1000 here; for example, N = 2.5 becomes Fx =
            // 2500. The support and area writers use the same factor.
            var fac = 1000;
            var cdbMbrResDict = staticToDict(memberResults);

            foreach (var lc in cdbMbrResDict)
            {
                if (loadcases.ContainsKey(lc.Key))
                {
                    var lcElementId = loadcases[lc.Key].ElementId;
                    foreach (var mbrResDict in lc.Value)
                    {
                        var currentElement = _doc.GetElement(mbrResDict.Key);
                        if (currentElement != null)
                        {
                            var crv = getCurve(currentElement);
                            if (crv == null)
                                continue;

                            var barPointResults = new List<BarPointResults>();
                            foreach (var mbrRes in mbrResDict.Value)
                            {
                                // Example: Xi 0.25 on a curve of length 12 gives 3 in curve length
                                // units before Units.ft2m converts it.
                                var barPointRes = new BarPointResults(Units.ft2m(mbrRes.Xi * crv.Length))
                                {
                                    Fx = mbrRes.N * fac,
                                    Fy = mbrRes.Vy * fac,
                                    Fz = mbrRes.Vz * fac,
                                    My = mbrRes.My * fac,
                                    Mz = mbrRes.Mz * fac
                                };
                                barPointResults.Add(barPointRes);
                            }
                            var barResults = new BarResultsByPoints(barPointResults);
                            // All stations of one element and load case go in through a single
                            // SetBarResults call.
                            rvtResBuilder.SetBarResults(currentElement.Id, lcElementId, barResults);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects support reactions per load case into per-element buckets, then writes each
        /// bucket once. Bar hosts receive BarResultsInNodes, and floor and wall hosts receive
        /// surface node results. Because boundary conditions are redirected to their host element,
        /// several supports on one host merge into one bucket before writing.
        /// </summary>
        private void createSupportResults(ResultsPackageBuilder rvtResBuilder, List<SupportForce> supportResults, Dictionary<int, (string Title, ElementId ElementId)> loadcases)
        {
            var fac = 1000.0;
            var cdbSupportResultsDict = staticToDict(supportResults);
            foreach (var lc in cdbSupportResultsDict)
            {
                if (loadcases.ContainsKey(lc.Key))
                {
                    var lcElementId = loadcases[lc.Key].ElementId;
                    var barSupportNodes = new Dictionary<ElementId, List<BarNodeResults>>();
                    var surfaceSupportNodes = new Dictionary<ElementId, List<SurfaceNodeResults>>();

                    foreach (var supEleRes in lc.Value)
                    {
                        var currentElement = _doc.GetElement(supEleRes.Key);
                        if (currentElement != null)
                        {
                            var supPtForcesList = supEleRes.Value;
                            // The type of the first record chooses the handler. A lone point force
                            // goes to the point handler, while line and area records are cast as a
                            // whole, which requires every record of that element to be the same
                            // kind. Several point records for one element match no branch and add
                            // nothing.
                            if (supPtForcesList.Any())
                            {
                                var supPtForce = supPtForcesList.First();
                                if (supPtForcesList.Count == 1 && supPtForce is SupportPointForces supPtForces)
                                {
                                    this.createSupportResultsPoint(currentElement, barSupportNodes, supPtForces, fac);
                                }
                                else if (supPtForce is SupportLineForces)
                                {
                                    this.createSupportResultsLine(currentElement, surfaceSupportNodes, barSupportNodes, supPtForcesList.Cast<SupportLineForces>(), fac);
                                }
                                else if (supPtForce is SupportAreaForces)
                                {
                                    this.createSupportResultsArea(currentElement, surfaceSupportNodes, supPtForcesList.Cast<SupportAreaForces>(), fac);
                                }
                            }
                        }
                    }

                    // Writing waits until every support of the load case has been gathered, so
                    // each host gets one call carrying all its nodes.
                    foreach (var e in barSupportNodes)
                    {
                        BarResultsInNodes barResults = new BarResultsInNodes(e.Value);
                        rvtResBuilder.SetBarResults(e.Key, lcElementId, barResults);
                    }
                    foreach (var e in surfaceSupportNodes)
                        rvtResBuilder.SetSurfaceResults(e.Key, lcElementId, e.Value);
                }
            }
        }

        /// <summary>
        /// Adds one surface node result per area support record at its stored position, used as
        /// delivered. It appends to the element's existing bucket when another support already
        /// created one.
        /// </summary>
        private void createSupportResultsArea(Element element, Dictionary<ElementId, List<SurfaceNodeResults>> surfaceNodeResults, IEnumerable<SupportAreaForces> supportAreaForces, double fac)
        {
            //create new list of nodeResults or take existing
            if (!surfaceNodeResults.TryGetValue(element.Id, out var nodeResults))
            {
                nodeResults = new List<SurfaceNodeResults>();
                surfaceNodeResults.Add(element.Id, nodeResults);
            }

            foreach (var supLineRes in supportAreaForces)
            {
                var nodeRes = new SurfaceNodeResults(supLineRes.Position.X, supLineRes.Position.Y, supLineRes.Position.Z)
                {
                    ReactionFx = supLineRes.PX * fac,
                    ReactionFy = supLineRes.PY * fac,
                    ReactionFz = supLineRes.PZ * fac,
                    ReactionMx = supLineRes.MX * fac,
                    ReactionMy = supLineRes.MY * fac,
                    ReactionMz = supLineRes.MZ * fac
                };
                nodeResults.Add(nodeRes);
            }
        }

        /// <summary>
        /// For a boundary condition, takes the condition's own curve and switches to its host.
        /// Floors and walls get surface node results placed on a curve: the condition curve if
        /// known, otherwise the host edge whose midpoint is highest. Other hosts get bar node
        /// results at distances along their first active analytical curve. In both cases xi is
        /// aligned with the curve direction first.
        /// </summary>
        private void createSupportResultsLine(Element element, Dictionary<ElementId, List<SurfaceNodeResults>> surfaceNodeResults, Dictionary<ElementId, List<BarNodeResults>> barNodeResults, IEnumerable<SupportLineForces> supportLineForces, double fac)
        {
            Curve crvSeg = null;
            // The condition's own curve is captured before element is replaced by the host,
            // because afterwards only the host is reachable.
            if (element is BoundaryConditions condition)
            {
                crvSeg = condition.GetCurve();
                element = _doc.GetElement(condition.HostElement.GetElementId());
            }
            var crvs = getCurves(element);
            // A host without active analytical curves adds nothing for this support.
            if (!crvs.Any())
                return;

            var crv = crvs.First();
            if (element is Floor || element is Wall)
            {
                if (crvSeg != null)
                    crv = crvSeg;
                else
                {
                    XYZ top = null;
                    // The highest midpoint wins, and ties keep the earlier curve. For a wall whose
                    // bottom edge midpoint is at Z 0 and top edge at Z 10, the top edge is chosen.
                    foreach (var item in crvs)
                    {
                        XYZ mid = item.Evaluate(0.5, true);
                        if (top == null || (mid.Z > top.Z))
                        {
                            top = mid;
                            crv = item;
                        }
                    }
                }

                if (!surfaceNodeResults.TryGetValue(element.Id, out var nodeResults))
                {
                    nodeResults = new List<SurfaceNodeResults>();
                    surfaceNodeResults.Add(element.Id, nodeResults);
                }

                // Direction is checked against the curve actually used for placement, which may be
                // the condition curve or the chosen top edge.
                supportLineForces = checkSupportLineForceDirection(supportLineForces, crv);
                foreach (var supLineRes in supportLineForces)
                {
                    // xi above 1 is clamped to 1 before the normalized evaluation, and the point
                    // is then converted with ResultsHelper.Feet2Meter.
                    var point = crv.Evaluate(supLineRes.xi > 1 ? 1 : supLineRes.xi, true);
                    point = ResultsHelper.Feet2Meter(point);
                    var nodeRes = new SurfaceNodeResults(point.X , point.Y, point.Z)
                    {
                        ReactionFx = supLineRes.PX * fac,
                        ReactionFy = supLineRes.PY * fac,
                        ReactionFz = supLineRes.PZ * fac,
                        ReactionMx = supLineRes.MX * fac,
                        ReactionMy = supLineRes.MY * fac,
                        ReactionMz = supLineRes.MZ * fac
                    };
                    nodeResults.Add(nodeRes);
                }
            }
            else
            {
                if (!barNodeResults.TryGetValue(element.Id, out var nodeResults))
                {
                    nodeResults = new List<BarNodeResults>();
                    barNodeResults.Add(element.Id, nodeResults);
                }

                supportLineForces = checkSupportLineForceDirection(supportLineForces, crv);
                foreach (var supLineRes in supportLineForces)
                {
                    // The distance along the bar is xi times the curve length converted with
                    // Units.ft2m; for example, xi 0.5 on length 8 gives 4 before conversion.
                    var nodeRes = new BarNodeResults(Units.ft2m(supLineRes.xi * crv.Length))
                    {
                        ReactionFx = supLineRes.PX * fac,
                        ReactionFy = supLineRes.PY * fac,
                        ReactionFz = supLineRes.PZ * fac,
                        ReactionMx = supLineRes.MX * fac,
                        ReactionMy = supLineRes.MY * fac,
                        ReactionMz = supLineRes.MZ * fac
                    };
                    nodeResults.Add(nodeRes);
                }
            }
        }

        /// <summary>
        /// Compares the curve point at the first record's xi with that record's stored position,
        /// converted through ToRvtPoint and M2Feet. If they are more than 0.001 apart, the records
        /// run opposite to the curve: every xi becomes 1 - xi and the order is reversed. On a curve
        /// of length 10, a first xi of 0.2 evaluates 2 from the start while the stored point lies 8
        /// from it, so xi becomes 0.8. The sequence must be non-empty; callers pass only lists that
        /// passed Any().
        /// </summary>
        private static IEnumerable<SupportLineForces> checkSupportLineForceDirection(IEnumerable<SupportLineForces> supportLineForces, Curve crv)
        {
            var firstSupPt = supportLineForces.First();
            var supPtEval = crv.Evaluate(firstSupPt.xi, true);
            var supPtOu = ResultsHelper.M2Feet(ResultsHelper.ToRvtPoint(firstSupPt.Position));
            if (supPtEval.DistanceTo(supPtOu) > 0.001)
            {
                foreach (var supFor in supportLineForces)
                    supFor.xi = 1 - supFor.xi;
                // xi is changed in place on the record objects, and Reverse is deferred, so
                // callers iterate the flipped values in reversed order.
                supportLineForces = supportLineForces.Reverse();
            }
            return supportLineForces;
        }

        /// <summary>
        /// Places a point reaction on a bar at xi 0 or 1. With a boundary condition its point
        /// decides: within 1e-6 of the start gives 0, within 1e-6 of the end gives 1, otherwise the
        /// initial 0 is kept. Without one, the higher end is used: a start above the end gives 0,
        /// otherwise 1, so a level bar takes its end point.
        /// </summary>
        private void createSupportResultsPoint(Element element, Dictionary<ElementId, List<BarNodeResults>> barNodeResults, SupportPointForces supportPointForce, double fac)
        {
            XYZ point = null;
            if (element is BoundaryConditions condition)
            {
                point = condition.Point;
                element = _doc.GetElement(condition.HostElement.GetElementId());
            }
            // Floor and wall hosts add nothing through this handler.
            if (element is Floor || element is Wall) //should not happen
                return;

            var crv = getCurve(element);
            if (crv == null)
                return;

            var xiOfPt = 0.0;
            var start = crv.GetEndPoint(0);
            var end = crv.GetEndPoint(1);
            if (point != null)
            {
                if (start.DistanceTo(point) < 0.000001)
                    xiOfPt = 0.0;
                else if (end.DistanceTo(point) < 0.000001)
                    xiOfPt = 1.0;
            }
            else
            {
                xiOfPt = start.Z > end.Z ? 0.00 : 1.00;
            }

            // Buckets are shared with createSupportResultsLine through barNodeResults, so point
            // and line supports on one bar end up in one node list.
            if (!barNodeResults.TryGetValue(element.Id, out var nodeResults))
            {
                nodeResults = new List<BarNodeResults>();
                barNodeResults.Add(element.Id, nodeResults);
            }
            // The distance is 0 or the full curve length, converted by Units.ft2m.
            var nodeRes = new BarNodeResults(Units.ft2m((xiOfPt * crv.Length)))
            {
                ReactionFx = supportPointForce.PX * fac,
                ReactionFy = supportPointForce.PY * fac,
                ReactionFz = supportPointForce.PZ * fac,
                ReactionMx = supportPointForce.MX * fac,
                ReactionMy = supportPointForce.MY * fac,
                ReactionMz = supportPointForce.MZ * fac
            };
            nodeResults.Add(nodeRes);
        }

        /// <summary>
        /// Per selected load case and element, builds SurfaceResults from each record's position as
        /// delivered. It uses the membrane values NXX, NYY and NXY, the shears VX and VY, and the
        /// moments MXX, MYY and MXY, each times 1000. With the mesh imported, node ids are also
        /// written under NodeId for the same load case, in record order, so each id lines up with
        /// its point.
        /// </summary>
        private void createAreaResults(ResultsPackageBuilder rvtResBuilder, List<AreaResults> areaResults, Dictionary<int, (string Title, ElementId ElementId)> loadcases, bool importMesh)
        {
            var fac = 1000;
            var cdbAreaResDict = staticToDict(areaResults);

            foreach (var lc in cdbAreaResDict)
            {
                if (loadcases.ContainsKey(lc.Key))
                {
                    var lcElementId = loadcases[lc.Key].ElementId;
                    foreach (var areaInfo in lc.Value)
                    {
                        var currentElement = _doc.GetElement(areaInfo.Key);
                        if (currentElement != null)
                        {
                            var surPointResults = new List<SurfacePointResults>();
                            foreach (var areaRes in areaInfo.Value)
                            {
                                var surPointRes = new SurfacePointResults(areaRes.Position.X, areaRes.Position.Y, areaRes.Position.Z)
                                {
                                    Fxx = areaRes.NXX * fac,
                                    Fyy = areaRes.NYY * fac,
                                    Fxy = areaRes.NXY * fac,
                                    Qxx = areaRes.VX * fac,
                                    Qyy = areaRes.VY * fac,
                                    Mxx = areaRes.MXX * fac,
                                    Myy = areaRes.MYY * fac,
                                    Mxy = areaRes.MXY * fac
                                };
                                surPointResults.Add(surPointRes);
                            }
                            var surResults = new SurfaceResults(surPointResults);
                            rvtResBuilder.SetSurfaceResults(currentElement.Id, lcElementId, surResults);
                            if (importMesh)
                                rvtResBuilder.SetArbitraryResult(currentElement.Id, lcElementId, "NodeId", areaInfo.Value.Select(e => (double)e.NodeId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups records by load case id, then by element Guid, keeping their order within each
        /// list. Records (lc1,A), (lc2,A), (lc1,A) give lc1 with A holding the first and third, and
        /// lc2 with A holding the second. The Guid strings are later resolved with
        /// Document.GetElement.
        /// </summary>
        private static Dictionary<int, Dictionary<string, List<T>>> staticToDict<T>(List<T> results) where T : Results
        {
            var dict = new Dictionary<int, Dictionary<string, List<T>>>();
            foreach (var res in results)
            {
                if (!dict.TryGetValue(res.LoadCaseId, out var secondLevel))
                {
                    secondLevel = new Dictionary<string, List<T>>();
                    dict.Add(res.LoadCaseId, secondLevel);
                }

                if (!secondLevel.TryGetValue(res.Guid, out var thirdLevel))
                {
                    thirdLevel = new List<T>();
                    secondLevel.Add(res.Guid, thirdLevel);
                }

                thirdLevel.Add(res);
            }
            return dict;
        }

        /// <summary>
        /// Top takes As2 and bottom takes As1. Each element written here is recorded so
        /// createBeamReinforcement does not overwrite it.
        /// </summary>
        private void createDesignReinforcement(ResultsPackageBuilder rvtResBuilder, List<DesignElementReinforcement> designReinforcement, HashSet<ElementId> alreadySetDict)
        {
            // Values are written per element without a load case. Each array has one entry per
            // record, so Location_X stations (Xi times curve length via Units.ft2m) pair with the
            // reinforcement values by index.
            var designReinDict = reinforcementToDict(designReinforcement);

            foreach (var desReinEle in designReinDict)
            {
                var currentElement = _doc.GetElement(desReinEle.Key);
                if (currentElement != null)
                {
                    var crv = getCurve(currentElement);
                    if (crv == null)
                        continue;

                    rvtResBuilder.SetBarResult(currentElement.Id, null, DomainResultType.Location_X, desReinEle.Value.Select(e => Units.ft2m(e.Xi * crv.Length)));
                    rvtResBuilder.SetBarResult(currentElement.Id, null, LinearResultType.LongitudinalBottom, desReinEle.Value.Select(e => e.LongitudinalAs1));
                    rvtResBuilder.SetBarResult(currentElement.Id, null, LinearResultType.LongitudinalTop, desReinEle.Value.Select(e => e.LongitudinalAs2));
                    rvtResBuilder.SetArbitraryResult(currentElement.Id, null, "beam_Shear", desReinEle.Value.Select(e => e.TransverseStirrupAsw));
                    rvtResBuilder.SetArbitraryResult(currentElement.Id, null, "beam_ShearFlange", desReinEle.Value.Select(e => e.TransverseStirrupFlange));

                    // Only elements that actually received values are recorded; those skipped for
                    // a missing element or curve remain open for createBeamReinforcement.
                    if (!alreadySetDict.Contains(currentElement.Id))
                        alreadySetDict.Add(currentElement.Id);
                }
            }
        }

        /// <summary>
        /// Writes beam reinforcement for elements not already filled from design element
        /// reinforcement. Lower and upper longitudinal areas go to the bottom and top linear types,
        /// and the lateral, stirrup and flange stirrup areas go to the beam_ arbitrary
        /// measurements.
        /// </summary>
        private void createBeamReinforcement(ResultsPackageBuilder rvtResBuilder, List<BeamReinforcement> beamReinforcement, HashSet<ElementId> alreadySetDict)
        {
            var beamReinDict = reinforcementToDict(beamReinforcement);

            foreach (var beamRein in beamReinDict)
            {
                var currentElement = _doc.GetElement(beamRein.Key);
                if (currentElement != null && !alreadySetDict.Contains(currentElement.Id))
                {
                    var crv = getCurve(currentElement);
                    if (crv == null)
                        continue;

                    rvtResBuilder.SetBarResult(currentElement.Id, null, DomainResultType.Location_X, beamRein.Value.Select(e => Units.ft2m(e.Xi * crv.Length)));
                    rvtResBuilder.SetBarResult(currentElement.Id, null, LinearResultType.LongitudinalBottom, beamRein.Value.Select(e => e.LongitudinalLowerAs));
                    rvtResBuilder.SetBarResult(currentElement.Id, null, LinearResultType.LongitudinalTop, beamRein.Value.Select(e => e.LongitudinalUpperAs));
                    rvtResBuilder.SetArbitraryResult(currentElement.Id, null, "beam_LongitudinalLateral", beamRein.Value.Select(e => e.LongitudinalLateralAs));
                    rvtResBuilder.SetArbitraryResult(currentElement.Id, null, "beam_Shear", beamRein.Value.Select(e => e.TransverseStirrupAsw));
                    rvtResBuilder.SetArbitraryResult(currentElement.Id, null, "beam_ShearFlange", beamRein.Value.Select(e => e.TransverseStirrupFlange));
                }
            }
        }

        /// <summary>
        /// Column reinforcement does not consult the already-set elements. It writes stations plus
        /// longitudinal, constructive and shear areas as the column_ arbitrary results.
        /// </summary>
        private void createColumnReinforcement(ResultsPackageBuilder rvtResBuilder, List<ColumnReinforcement> columnReinforcement)
        {
            var beamReinDict = reinforcementToDict(columnReinforcement);

            foreach (var beamRein in beamReinDict)
            {
                var currentElement = _doc.GetElement(beamRein.Key);
                if (currentElement != null)
                {
                    var crv = getCurve(currentElement);
                    if (crv == null)
                        continue;

                    rvtResBuilder.SetBarResult(currentElement.Id, null, DomainResultType.Location_X, beamRein.Value.Select(e => Units.ft2m(e.Xi * crv.Length)));
                    rvtResBuilder.SetArbitraryResult(currentElement.Id, null, "column_Longitudinal", beamRein.Value.Select(e => e.LongitudinalAs));
                    rvtResBuilder.SetArbitraryResult(currentElement.Id, null, "column_Constructive", beamRein.Value.Select(e => e.ConstructiveAs));
                    rvtResBuilder.SetArbitraryResult(currentElement.Id, null, "column_Shear", beamRein.Value.Select(e => e.ShearReinforcement));
                }
            }
        }

        /// <summary>
        /// Writes surface reinforcement per element with positions used as delivered. Upper and
        /// lower longitudinal and transverse areas map to the four SurfaceResultType values, the
        /// stirrup area to area_Shear, and node ids to NodeId only when the mesh measurement was
        /// declared.
        /// </summary>
        private void createAreaReinforcement(ResultsPackageBuilder rvtResBuilder, List<AreaReinforcement> areaReinforcement, bool importMesh)
        {
            var areaReinDict = reinforcementToDict(areaReinforcement);

            foreach (var areaRein in areaReinDict)
            {
                var currentElement = _doc.GetElement(areaRein.Key);
                if (currentElement != null)
                {
                    rvtResBuilder.SetSurfaceResult(currentElement.Id, null, DomainResultType.Location_X, areaRein.Value.Select(e => e.Position.X));
                    rvtResBuilder.SetSurfaceResult(currentElement.Id, null, DomainResultType.Location_Y, areaRein.Value.Select(e => e.Position.Y));
                    rvtResBuilder.SetSurfaceResult(currentElement.Id, null, DomainResultType.Location_Z, areaRein.Value.Select(e => e.Position.Z));
                    rvtResBuilder.SetSurfaceResult(currentElement.Id, null, SurfaceResultType.LongitudinalUpper,     areaRein.Value.Select(e => e.LongitudinalUpperASO));
                    rvtResBuilder.SetSurfaceResult(currentElement.Id, null, SurfaceResultType.LongitudinalLower,     areaRein.Value.Select(e => e.LongitudinalLowerASU));
                    rvtResBuilder.SetSurfaceResult(currentElement.Id, null, SurfaceResultType.TransverseUpper,       areaRein.Value.Select(e => e.TransverseUpperASQ));
                    rvtResBuilder.SetSurfaceResult(currentElement.Id, null, SurfaceResultType.TransverseLower,       areaRein.Value.Select(e => e.TransverseLowerASQ));
                    rvtResBuilder.SetArbitraryResult(currentElement.Id, null, "area_Shear", areaRein.Value.Select(e => e.TransverseStirrupASS));
                    if (importMesh)
                        rvtResBuilder.SetArbitraryResult(currentElement.Id, null, "NodeId", areaRein.Value.Select(e => (double)e.NodeId));
                }
            }
        }

        /// <summary>
        /// Groups by element Guid only, since each query already belongs to one design case; record
        /// order is kept.
        /// </summary>
        private static Dictionary<string, List<T>> reinforcementToDict<T>(List<T> results) where T : Reinforcement
        {
            var dict = new Dictionary<string, List<T>>();
            foreach (var res in results)
            {
                if (!dict.TryGetValue(res.Guid, out var secondLevel))
                {
                    secondLevel = new List<T>();
                    dict.Add(res.Guid, secondLevel);
                }
                
                secondLevel.Add(res);
            }
            return dict;
        }

        /// <summary>
        /// Accepts either an AnalyticalModel or a physical element whose analytical model is
        /// fetched. Any exception from GetCurve is swallowed and null returned, as it is when no
        /// analytical model exists; every caller treats null as a reason to skip the element.
        /// </summary>
        private static Curve getCurve(Element element)
        {
            Curve crv = null;
            AnalyticalModel anaModel = null;
            if (element is AnalyticalModel model)
                anaModel = model;
            else
                anaModel = element.GetAnalyticalModel();

            if (anaModel != null)
            {
                try
                {
                    crv = anaModel.GetCurve();
                }
                catch (Exception e)
                {
                    e.ToString();
                }
            }
            return crv;
        }

        /// <summary>
        /// Same lookup as getCurve but returns the active curves. A missing analytical model or a
        /// thrown exception gives an empty list, which createSupportResultsLine treats as nothing
        /// to add.
        /// </summary>
        private static List<Curve> getCurves(Element element)
        {
            var lst = new List<Curve>();
            AnalyticalModel anaModel = null;
            if (element is AnalyticalModel model)
                anaModel = model;
            else
                anaModel = element.GetAnalyticalModel();

            if (anaModel != null)
            {
                try
                {
                    lst.AddRange(anaModel.GetCurves(AnalyticalCurveType.ActiveCurves));
                }
                catch (Exception e)
                {
                    e.ToString();
                }
            }

            return lst;
        }



        /// <summary>
        /// Builds a sample package in a transaction from the first structural beam, the first floor
        /// and the first two LoadCase elements. It adds linear, arbitrary linear, surface and
        /// arbitrary surface values before Finish and Commit. An exception inside the try rolls
        /// back, shows a TaskDialog with the message and returns Failed.
        /// </summary>
        private Result example(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Result result = Result.Succeeded;
            var doc = commandData.Application.ActiveUIDocument.Document;

            //we arbitrarily chose a floor as a surface result element, and a analytical line belonging to one of the beams of a frame
            linearElementId = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfType<FamilyInstance>().Where(e => e.StructuralType == StructuralType.Beam).First().Id;
            // These lookups and the load case indexing sit before the try, so a model without a
            // beam, a floor or two load cases leaves the method with an exception instead of a
            // Failed result.
            surfaceElementId = new FilteredElementCollector(doc).OfClass(typeof(Floor)).OfType<Floor>().First().Id;

            //retrieve the current load cases
            var collector = new FilteredElementCollector(doc);
            var loadCases = collector.OfClass(typeof(LoadCase)).Select(e => e.Id).ToList();
            // Needs at least two LoadCase elements; which two is decided by the collector's order.
            loadCaseId1 = loadCases[0];
            loadCaseId2 = loadCases[1];

            // create the results package in a transaction
            Transaction trans = new Transaction(doc);

            try
            {
                trans.SetName("ResultsInRevit_Transaction");
                trans.Start();
                // The linear and surface writers read index 0 and index 1 of this array as the two
                // load cases.
                var loadCaseIds = new ElementId[] { loadCaseId1, loadCaseId2 };

                // create the results package builder
                var resultsPackageBuilder = createResultsPackageBuilder(doc);

                // define results for the linear element
                AddLinearResults(resultsPackageBuilder, linearElementId, loadCaseIds);

                //define linear arbitrary results
                AddArbitraryLinearResults(resultsPackageBuilder, linearElementId, loadCaseIds);

                // define results for the surface element
                AddSurfaceResults(doc, resultsPackageBuilder, surfaceElementId, new ElementId[] { loadCaseId1, loadCaseId2 });

                // define surface arbitrary results
                AddArbitrarySurfaceResults(doc, resultsPackageBuilder, surfaceElementId);

                // finish the setup
                resultsPackageBuilder.Finish();

                // commit the transaction
                trans.Commit();
            }

            catch (Exception e)
            {
                trans.RollBack();
                TaskDialog.Show("Failed to write results to Revit", e.Message.ToString());
                result = Result.Failed;
            }

            return result;
        }

        /// <summary>
        /// The package Guid comes from the packageGuid field, drawn when the instance was created.
        /// Only the five metadata setters below are applied, fewer than setPackBuilderInfos uses.
        /// </summary>
        private ResultsPackageBuilder createResultsPackageBuilder(Document doc)
        {
            var resultsAccess = ResultsAccess.CreateResultsAccess(doc);
            var resultsPackageBuilder = resultsAccess.CreateResultsPackage(packageGuid, "ResultsInRevit", UnitsSystem.Imperial, ResultsPackageTypes.SimpleLoadCasePackage);

            // provide details about the origin of the package
            resultsPackageBuilder.SetAnalysisName("ResultsInRevit_Analysis");
            resultsPackageBuilder.SetModelName("ResultsInRevit_Model");
            resultsPackageBuilder.SetDescription("Sample results");
            resultsPackageBuilder.SetVendorDescription("Autodesk");
            resultsPackageBuilder.SetVendorId("ADSK");

            return resultsPackageBuilder;
        }

        /// <summary>
        /// Ten stations from 0.1 to 1.0 pair by index with ten values per result type. The second
        /// load case repeats the stations and doubles every value, so LongitudinalTop 4.01 becomes
        /// 8.02 and Moment_Z 1.21 becomes 2.42.
        /// </summary>
        private void AddLinearResults(ResultsPackageBuilder resultsPackageBuilder, ElementId elementId, ElementId[] loadCaseIds)
        {
            var locationsAlongMemberPercent = new List<double>() { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };
            var resultTypeAndValues = new List<Tuple<LinearResultType, List<double>>>() {
                new Tuple<LinearResultType, List<double>>(LinearResultType.LongitudinalTop, new List<double>() { 4.01, 4.02, 4.03, 4.04, 4.05, 4.06, 4.07, 4.08, 4.09, 4.1 }),
                new Tuple<LinearResultType, List<double>>(LinearResultType.LongitudinalBottom, new List<double>() { -0.4, -0.3, -0.2, -0.1, 0.0, 0.1, 0.2, 0.3, 0.4, 0.5 }),
                new Tuple<LinearResultType, List<double>>(LinearResultType.LongitudinalRight, new List<double>() { 1.0, 1.2, 1.3, 1.4, 1.5, 1.6, 1.7, 1.8, 1.9, 2.0 }),
                new Tuple<LinearResultType, List<double>>(LinearResultType.Moment_Y, new List<double>() { 1.6, 1.6, 1.6, 1.6, 1.6, 1.6, 1.6, 1.6, 1.6, 1.6 }),
                new Tuple<LinearResultType, List<double>>(LinearResultType.Moment_Z, new List<double>() { 1.21, 1.0, 0.9, 0.4, 0.1, 0.1, 0.4, 0.9, 1.0, 1.21 }),
                new Tuple<LinearResultType, List<double>>(LinearResultType.Axial, new List<double>() { 6.21, 6.0, 5.9, 5.4, 5.1, 5.1, 5.4, 5.9, 6.0, 6.21 })
            };

            var loadCaseId = loadCaseIds[0];
            resultsPackageBuilder.SetBarResult(elementId, loadCaseId, DomainResultType.Location_X, locationsAlongMemberPercent);
            foreach (var resultTypeAndValue in resultTypeAndValues)
                resultsPackageBuilder.SetBarResult(elementId, loadCaseId, resultTypeAndValue.Item1, resultTypeAndValue.Item2);

            //provide results for the second load case -- copy the same contour but with different values
            var loadCaseId2 = loadCaseIds[1];
            resultsPackageBuilder.SetBarResult(elementId, loadCaseId2, DomainResultType.Location_X, locationsAlongMemberPercent);
            foreach (var resultTypeAndValue in resultTypeAndValues)
                resultsPackageBuilder.SetBarResult(elementId, loadCaseId2, resultTypeAndValue.Item1,
                   resultTypeAndValue.Item2.Select(s => 2 * s)
                );
        }

        /// <summary>
        /// Angle results for the first load case only. Each of the four names is declared in
        /// degrees and minutes, then filled with ten values matching the ten stations set here.
        /// </summary>
        private void AddArbitraryLinearResults(ResultsPackageBuilder resultsPackageBuilder, ElementId elementId, ElementId[] loadCaseIds)
        {
            var resultTypeAndValues = new List<Tuple<string, List<double>>>() {
                new Tuple<string, List<double>>("RnfBarsAngleBottom", new List<double>() { 45.0, 30.0, 15.0, 60.0, 0.0, 0.0, 10.0, 0.0, 0.0, 90.0 }),
                new Tuple<string, List<double>>("RnfBarsAngleTop", new List<double>() { 45.0, 30.0, 15.0, 60.0, 0.0, 0.0, 10.0, 0.0, 0.0, 90.0 }),
                new Tuple<string, List<double>>("RnfBarsAngleLeft", new List<double>() { 45.0, 30.0, 15.0, 60.0, 0.0, 0.0, 10.0, 0.0, 0.0, 90.0 }),
                new Tuple<string, List<double>>("RnfBarsAngleRight", new List<double>() { 45.0, 30.0, 15.0, 60.0, 0.0, 0.0, 10.0, 0.0, 0.0, 90.0 })
            };

            var loadCaseId = loadCaseIds[0];
            var locationsAlongMemberPercent = new List<double>() { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };

            resultsPackageBuilder.SetBarResult(elementId, loadCaseId, DomainResultType.Location_X, locationsAlongMemberPercent);
            foreach (var resultTypeAndValue in resultTypeAndValues)
            {
                //add required measurement specification prior to setting values
                resultsPackageBuilder.AddMeasurement(resultTypeAndValue.Item1, MeasurementResultType.Scalar, UnitType.UT_Angle, DisplayUnitType.DUT_DEGREES_AND_MINUTES, MeasurementDependencyType.Independent);
                resultsPackageBuilder.SetArbitraryResult(elementId, loadCaseId, resultTypeAndValue.Item1, resultTypeAndValue.Item2);
            }
        }

        /// <summary>
        /// Samples the element's active analytical curves, adding each curve's parameter midpoint
        /// and then its end point. A floor with four edges therefore yields eight points in edge
        /// order.
        /// </summary>
        private List<XYZ> GetSurfaceContourPoints(Document doc, ElementId elementId)
        {
            var points = new List<XYZ>();

            // get the analytical model curves from the element
            var element = doc.GetElement(elementId);
            var analyticalModel = element.GetAnalyticalModel();
            IList<Curve> curves = analyticalModel.GetCurves(AnalyticalCurveType.ActiveCurves);

            // edges are separated by 3 points: first and last are the corners of the curve, and the middle is a sample from the middle
            foreach (Curve curve in curves)
            {
                // The raw end parameters are averaged for the midpoint, which is why Evaluate is
                // called with normalized set to false.
                var param0 = curve.GetEndParameter(0);
                var param1 = curve.GetEndParameter(1);
                XYZ p0 = curve.Evaluate(param0, false);
                XYZ p1 = curve.Evaluate(0.5 * (param0 + param1), false);
                XYZ p2 = curve.Evaluate(param1, false);
                points.Add(p1);
                points.Add(p2);
            }

            return points;
        }

        /// <summary>
        /// Six surface result types get the values (X + Y + Z) × coeff, with coeff multiplied by 10
        /// before each type: 0.01, 0.1, 1, 10, 100 and 1000. A point (1, 2, 3) gives 0.06 for
        /// Stress_XX_bottom and 6000 for Membrane_XY.
        /// </summary>
        private List<Tuple<SurfaceResultType, List<double>>> GenerateSampleSurfaceResultsForContour(List<XYZ> points)
        {
            var results = new SurfaceResultType[] { SurfaceResultType.Stress_XX_bottom, SurfaceResultType.Stress_YY_bottom, SurfaceResultType.Stress_XX_Top, SurfaceResultType.Membrane_XX, SurfaceResultType.Membrane_YY, SurfaceResultType.Membrane_XY };

            // just generate values from the coordinates. not physically meaningful but used to prove the methodology
            List<Tuple<SurfaceResultType, List<double>>> resultsAndValues = new List<Tuple<SurfaceResultType, List<double>>>();
            var coeff = 1.0e-03;
            foreach (var result in results)
            {
                coeff = 10.0 * coeff;
                var values = points.Select(s => s.X * coeff + s.Y * coeff + s.Z * coeff).ToList();
                resultsAndValues.Add(new Tuple<SurfaceResultType, List<double>>(result, values));
            }

            return resultsAndValues;
        }

        /// <summary>
        /// Four arbitrary surface names, with coeff multiplied by 1.5 before each: 1.5e-4, 2.25e-4,
        /// 3.375e-4 and 5.0625e-4. A point (1, 2, 3) gives 9e-4 for Axx__Bottom.
        /// </summary>
        private List<Tuple<string, List<double>>> GenerateSampleArbitrarySurfaceResultsForContour(List<XYZ> points)
        {
            var results = new string[] { "Axx__Bottom", "Ayy__Bottom", "Axx__Top", "Ayy__Top" };

            // just generate values from the coordinates. not physically meaningful but used to prove the methodology
            var resultsAndValues = new List<Tuple<string, List<double>>>();
            var coeff = 1.0e-04;
            foreach (var result in results)
            {
                coeff = 1.5 * coeff;
                var values = points.Select(s => s.X * coeff + s.Y * coeff + s.Z * coeff).ToList();
                resultsAndValues.Add(new Tuple<string, List<double>>(result, values));
            }

            return resultsAndValues;
        }

        /// <summary>
        /// Writes the contour coordinates as Location_X, Location_Y and Location_Z plus the six
        /// sample types for both load cases, doubling the values for the second. One point list
        /// feeds every array, so all arrays have the same length.
        /// </summary>
        private void AddSurfaceResults(Document doc, ResultsPackageBuilder resultsPackageBuilder, ElementId elementId, ElementId[] loadCaseIds)
        {
            var points = GetSurfaceContourPoints(doc, elementId);

            var resultValues = GenerateSampleSurfaceResultsForContour(points);

            // set the first domain result as the x-coordinates of the points, and then do the same for y and z
            var loadCaseId = loadCaseIds[0];

            resultsPackageBuilder.SetSurfaceResult(elementId, loadCaseId, DomainResultType.Location_X, points.Select(s => s.X));
            resultsPackageBuilder.SetSurfaceResult(elementId, loadCaseId, DomainResultType.Location_Y, points.Select(s => s.Y));
            resultsPackageBuilder.SetSurfaceResult(elementId, loadCaseId, DomainResultType.Location_Z, points.Select(s => s.Z));

            // define remaining results the same as the first
            foreach (var resultValue in resultValues)
                resultsPackageBuilder.SetSurfaceResult(elementId, loadCaseId, resultValue.Item1, resultValue.Item2);

            // define another copy with different values
            var loadCaseId2 = loadCaseIds[1];
            resultsPackageBuilder.SetSurfaceResult(elementId, loadCaseId2, DomainResultType.Location_X, points.Select(s => s.X));
            resultsPackageBuilder.SetSurfaceResult(elementId, loadCaseId2, DomainResultType.Location_Y, points.Select(s => s.Y));
            resultsPackageBuilder.SetSurfaceResult(elementId, loadCaseId2, DomainResultType.Location_Z, points.Select(s => s.Z));
            foreach (var resultValue in resultValues)
                resultsPackageBuilder.SetSurfaceResult(elementId, loadCaseId2, resultValue.Item1, resultValue.Item2.Select(s => 2 * s));
        }

        /// <summary>
        /// Arbitrary surface values go in without a load case, and the locations are written again
        /// under that null case. Each name is declared as a square meter area measurement just
        /// before its values are set.
        /// </summary>
        private void AddArbitrarySurfaceResults(Document doc, ResultsPackageBuilder resultsPackageBuilder, ElementId elementId)
        {
            var points = GetSurfaceContourPoints(doc, elementId);
            var resultValues = GenerateSampleArbitrarySurfaceResultsForContour(points);

            // set the first domain result as the x-coordinates of the points, and then do the same for y and z
            resultsPackageBuilder.SetSurfaceResult(elementId, null, DomainResultType.Location_X, points.Select(s => s.X));
            resultsPackageBuilder.SetSurfaceResult(elementId, null, DomainResultType.Location_Y, points.Select(s => s.Y));
            resultsPackageBuilder.SetSurfaceResult(elementId, null, DomainResultType.Location_Z, points.Select(s => s.Z));

            // define remaining results the same as the first
            foreach (var resultValue in resultValues)
            {
                resultsPackageBuilder.AddMeasurement(resultValue.Item1, MeasurementResultType.Vectorial, UnitType.UT_Area, DisplayUnitType.DUT_SQUARE_METERS, MeasurementDependencyType.Dependent);
                resultsPackageBuilder.SetArbitraryResult(elementId, null, resultValue.Item1, resultValue.Item2);
            }
        }

        /// <summary>
        /// Sample element ids for the example methods; example replaces linearElementId,
        /// surfaceElementId and both load case ids with ids found in the document before using
        /// them.
        /// </summary>
        private ElementId linearElementId = new ElementId(262075);
        private ElementId surfaceElementId = new ElementId(263074);
        private ElementId loadCaseId1 = new ElementId(37232);
        private ElementId loadCaseId2 = new ElementId(37234);
        /// <summary>
        /// Guid for the sample package, drawn once per importer instance.
        /// </summary>
        private Guid packageGuid = Guid.NewGuid();
    }
}
