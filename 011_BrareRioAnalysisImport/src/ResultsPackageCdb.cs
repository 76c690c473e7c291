/*
 * Imports finite-element analysis results and required reinforcement from a CDB file into a Revit
 * results package for bar and surface elements. A constructor chooses which result types to read
 * from the package type and import code, and creates the results builder. InitCdb then opens and
 * upgrades the file and sets up the coordinate converter and the SystemCdb view that all later
 * reads go through. CreateResultsPackage loads the results, ties CDB load cases to Revit load
 * cases by name, and calls the base class's mapResults2Rvt. The overridden
 * setResultsLinearElements and setResultsSurfaceElements write bar station values and quad-node
 * values for each element, and the package is then finished. Dispose releases the open file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ResultsBuilder;
using Autodesk.Revit.DB.ResultsBuilder.Storage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;

using BrareRio.Analysis;
using BrareRio.Analysis.Import.Dialogs;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Integration;
using BrareRio.Revit;
using BrareRio.Utils;
using Units = BrareRio.Utils.Units;
using Math = System.Math;


namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// Expected order of use: construct it, call InitCdb and go on only if it returns true, call
    /// CreateResultsPackage, then Dispose to release the CDB. Every constructor clears m_isValid
    /// when none of the elements is a bar or a surface.
    /// </summary>
    public class ResultsPackageCdb : ResultsPackageCreator, System.IDisposable
    {
        /// <summary>
        /// Direction of the CDB vertical axis in the Revit frame. InitCdb replaces the BasisZ
        /// default with the converted axis. The extract methods flip Y and Z results when this axis
        /// does not point along +Z.
        /// </summary>
        private XYZ m_gravity = XYZ.BasisZ;
        /// <summary>
        /// Open CDB handle. InitCdb creates it and Dispose releases it.
        /// </summary>
        private ICdb m_cdb;
        /// <summary>
        /// Requested analysis result types. Bar maps to a List&lt;LinearResultType&gt; and Surface
        /// maps to a List&lt;SurfaceResultType&gt;. Readers cast the stored object back to those
        /// list types.
        /// </summary>
        private Dictionary<ResultsPackageCreator.StructuralDesignation, object> m_importResults;
        /// <summary>
        /// Requested reinforcement types. Bar maps to a List&lt;LinearResultType&gt; and Surface
        /// maps to a List&lt;OtherResultsTypeSurface&gt;. Both lists stay empty unless the package
        /// type has the Reinforcement bit.
        /// </summary>
        private Dictionary<ResultsPackageCreator.StructuralDesignation, object> m_importReinforcement;
        private LoadCasesManager m_loadCaseManager;
        /// <summary>
        /// Result view over m_cdb, built in InitCdb. Every lookup of results, nodes, beams and
        /// quads goes through it.
        /// </summary>
        private SystemCdb m_elbenorSys;
        /// <summary>
        /// Maps a CDB load case name to a Revit LoadCase and is filled by mapLoadCases. When
        /// results are written, a load case whose name is missing here is skipped.
        /// </summary>
        private Dictionary<string, LoadCase> m_LoadCaseMap;
        /// <summary>
        /// Design case id passed to every reinforcement read. It stays 0 unless the third
        /// constructor sets it.
        /// </summary>
        private int m_dcReinforcement;
        /// <summary>
        /// Load case ids to import. Null means every id that the CDB reports through loadCaseIds.
        /// </summary>
        private List<int> m_importLC;
        /// <summary>
        /// Second becomes true once the shear reinforcement measurement has been added, so that
        /// measurement is added at most once per package.
        /// </summary>
        private ElbenorPair<bool, bool> m_importShearRfc;
        private ElbenorPair<bool, bool> m_circRfc;
        /// <summary>
        /// Records, for each surface reinforcement type, whether its arbitrary measurement is
        /// already registered in the builder. getImportReinforcement creates the entries.
        /// </summary>
        private Dictionary<ResultsPackageCreator.OtherResultsTypeSurface, bool> m_rfSurfaceCreated;
        /// <summary>
        /// Flags for the model item kinds (nodes, lines, areas) that the element set needs. InitCdb
        /// passes them to SystemCdb.initSystem.
        /// </summary>
        private SystemCdb.ModelItems m_systemType;
        /// <summary>
        /// Converts CDB positions and vectors into the Revit coordinate frame chosen in InitCdb.
        /// </summary>
        private ISystemConverter m_systemConverter;

        /// <summary>
        /// Takes the document from the active UI document. m_importLC stays null here, so every CDB
        /// load case is imported. The result types follow the default import code, which includes
        /// reactions.
        /// </summary>
        public ResultsPackageCdb(
            ExternalCommandData revit,
            ResultsPackageTypes type,
            UnitsSystem units, string name = "Elbenor_AnalysisResulst") :
            base(revit.Application.ActiveUIDocument.Document,
                revit.Application.ActiveUIDocument, type,
                units, System.Guid.NewGuid(), name)
        {
            // If the base constructor marked the package invalid, none of the fields below are
            // set.
            if (m_isValid)
            {
                // defineSystemType scans the base class's m_elementSet. A zero result marks the
                // package invalid at the end of this block.
                m_systemType = defineSystemType();
                m_loadCaseManager = new LoadCasesManager(m_revitDocument);
                m_LoadCaseMap = new Dictionary<string, Autodesk.Revit.DB.Structure.LoadCase>();
                ResultsAccess access = ResultsAccess.CreateResultsAccess(m_revitDocument);
                // The builder is created here, before any result is written. CreateResultsPackage
                // completes it with Finish.
                m_resBuilder = access.CreateResultsPackage(m_guid, m_packageName, m_unitSys, m_rpType);
                setDefaultinfo(m_rpType);
                m_importShearRfc = new ElbenorPair<bool, bool>(true, false);
                m_circRfc = new ElbenorPair<bool, bool>(true, false);
                m_rfSurfaceCreated = new System.Collections.Generic.Dictionary<OtherResultsTypeSurface, bool>();
                m_importResults = getImportResults(type);
                // This call runs after the empty m_rfSurfaceCreated above is created. When
                // reinforcement is requested, it replaces that dictionary with one false entry per
                // surface type.
                m_importReinforcement = getImportReinforcement(type);
                if (m_systemType == 0) m_isValid = false;
            }
        }

        /// <summary>
        /// Takes an explicit element set, name and guid. m_importLC is filled with the number of
        /// every Revit load case known to LoadCasesManager, so only those ids are looked up in the
        /// CDB.
        /// </summary>
        public ResultsPackageCdb(Document revitDoc,
                System.Collections.Generic.List<Element> elementSet,
                ResultsPackageTypes type, UnitsSystem units,
                string package_name, System.Guid guid) :
            base( revitDoc, elementSet, type, units, guid, package_name)
        {
            if (m_isValid)
            {
                m_systemType = defineSystemType();
                m_loadCaseManager = new LoadCasesManager(m_revitDocument);
                m_LoadCaseMap = new Dictionary<string, Autodesk.Revit.DB.Structure.LoadCase>();
                m_importLC = m_loadCaseManager.getLoadCases().Select((lc) => { return lc.Number; }).ToList();
                ResultsAccess access = ResultsAccess.CreateResultsAccess(m_revitDocument);
                m_resBuilder = access.CreateResultsPackage(m_guid, m_packageName, m_unitSys, m_rpType);
                setDefaultinfo(m_rpType);
                m_importShearRfc = new ElbenorPair<bool, bool>(true, false);
                m_circRfc = new ElbenorPair<bool, bool>(true, false);
                m_rfSurfaceCreated = new System.Collections.Generic.Dictionary<OtherResultsTypeSurface, bool>();
                m_importResults = getImportResults(type);
                m_importReinforcement = getImportReinforcement(type);
                if (m_systemType == 0) m_isValid = false;
            }
        }

        /// <summary>
        /// Configured from ImportConfigData. m_target becomes the package name, m_lc gives the load
        /// case ids, and m_code selects the analysis result groups.
        /// </summary>
        public ResultsPackageCdb(Document revitDoc,
                System.Collections.Generic.List<Element> elementSet,
                ResultsPackageTypes type, UnitsSystem units,
                ImportConfigData data) :
            base( revitDoc, elementSet, type, units, System.Guid.NewGuid(), data.m_target)
        {
            if (m_isValid)
            {
                // The first listed load case serves as the design case only when the type is
                // exactly Reinforcement. For All, or for an empty list, the design case stays 0.
                // Example: type Reinforcement with m_lc [7, 9] gives 7.
                m_dcReinforcement = (type == ResultsPackageTypes.Reinforcement &&
                    data.m_lc.Count >= 1) ? data.m_lc.First() : 0;
                m_importLC = data.m_lc;
                m_systemType = defineSystemType();
                m_gravity = XYZ.BasisZ;
                m_loadCaseManager = new LoadCasesManager(m_revitDocument);
                m_LoadCaseMap = new Dictionary<string, Autodesk.Revit.DB.Structure.LoadCase>();
                ResultsAccess access = ResultsAccess.CreateResultsAccess(m_revitDocument);
                m_resBuilder = access.CreateResultsPackage(m_guid, m_packageName, m_unitSys, m_rpType);
                setDefaultinfo(m_rpType);
                m_importShearRfc = new ElbenorPair<bool, bool>(true, false);
                m_circRfc = new ElbenorPair<bool, bool>(true, false);
                m_rfSurfaceCreated = new System.Collections.Generic.Dictionary<OtherResultsTypeSurface, bool>();
                m_importResults = getImportResults(type, data.m_code);
                m_importReinforcement = getImportReinforcement(type);
                if (m_systemType == 0) m_isValid = false;
            }
        }
        /// <summary>
        /// Builds the analysis result lists from two bitmasks. Nothing is added unless type has the
        /// Results bit, and each ImportCode flag then adds its group. Example: a code with only
        /// Forces yields three bar types (normal force and two shears) and five surface types
        /// (three membrane forces and two shears). Support forces and moments are added for bars
        /// only.
        /// </summary>
        private System.Collections.Generic.Dictionary<ResultsPackageCreator.StructuralDesignation, object>
                getImportResults(ResultsPackageTypes type,
                    ImportCode code = ImportCode.ElementResultsWithReactions)
        {
            System.Collections.Generic.List<LinearResultType> resLinear = new System.Collections.Generic.List<LinearResultType>();
            if (((int)type & (int)ResultsPackageTypes.Results) == (int)ResultsPackageTypes.Results)
            {
                if ((code & ImportCode.Forces) == ImportCode.Forces)
                {
                    resLinear.Add(LinearResultType.NormalForceAtEnd);
                    resLinear.Add(LinearResultType.TransverseShearYAtEnd);
                    resLinear.Add(LinearResultType.TransverseShearZAtEnd);
                }
                if ((code & ImportCode.Moments) == ImportCode.Moments)
                {
                    resLinear.Add(LinearResultType.TorsionalMomentAtEnd);
                    resLinear.Add(LinearResultType.BendingMomentYAtEnd);
                    resLinear.Add(LinearResultType.BendingMomentZAtEnd);
                }
                if ((code & ImportCode.Displacements) == ImportCode.Displacements)
                {
                    resLinear.Add(LinearResultType.UX);
                    resLinear.Add(LinearResultType.UY);
                    resLinear.Add(LinearResultType.UZ);
                }
                if ((code & ImportCode.SupportForces) == ImportCode.SupportForces)
                {
                    resLinear.Add(LinearResultType.SupportForceXAtEnd);
                    resLinear.Add(LinearResultType.SupportForceYAtEnd);
                    resLinear.Add(LinearResultType.SupportForceZAtEnd);
                }
                if ((code & ImportCode.SupportMoments) == ImportCode.SupportMoments)
                {
                    resLinear.Add(LinearResultType.SupportMomentXAtEnd);
                    resLinear.Add(LinearResultType.SupportMomentYAtEnd);
                    resLinear.Add(LinearResultType.SupportMomentZAtEnd);
                }
            }
            System.Collections.Generic.List<SurfaceResultType> resSurface = new System.Collections.Generic.List<SurfaceResultType>();
            if (((int)type & (int)ResultsPackageTypes.Results) ==
                                            (int)ResultsPackageTypes.Results)
            {
                if ((code & ImportCode.Forces) == ImportCode.Forces)
                {
                    resSurface.Add(SurfaceResultType.NormalForceX);
                    resSurface.Add(SurfaceResultType.NormalForceXY);
                    resSurface.Add(SurfaceResultType.NormalForceY);
                    resSurface.Add(SurfaceResultType.TransverseShearX);
                    resSurface.Add(SurfaceResultType.TransverseShearY);
                }
                if ((code & ImportCode.Moments) == ImportCode.Moments)
                {
                    resSurface.Add(SurfaceResultType.BendingMomentX);
                    resSurface.Add(SurfaceResultType.BendingMomentXY);
                    resSurface.Add(SurfaceResultType.BendingMomentY);
                }
                if ((code & ImportCode.Displacements) == ImportCode.Displacements)
                {
                    resSurface.Add(SurfaceResultType.TranslationX);
                    resSurface.Add(SurfaceResultType.TranslationY);
                    resSurface.Add(SurfaceResultType.TranslationZ);
                }
            }
            // Both keys are always present, even when their lists are empty, so the indexer
            // lookups in the result writers find them.
            System.Collections.Generic.Dictionary<ResultsPackageCreator.StructuralDesignation, object > dict = new System.Collections.Generic.Dictionary<ResultsPackageCreator.StructuralDesignation, object >();
            dict[ResultsPackageCreator.StructuralDesignation.Bar] = resLinear;
            dict[ResultsPackageCreator.StructuralDesignation.Surface] = resSurface;
            return dict;
        }

        /// <summary>
        /// Builds the reinforcement lists for bars and surfaces. They are filled only when type has
        /// the Reinforcement bit: five cover and density types for bars, seven area types for
        /// surfaces.
        /// </summary>
        private System.Collections.Generic.Dictionary<ResultsPackageCreator.StructuralDesignation, object > getImportReinforcement( ResultsPackageTypes type,
                                        ImportCode code = ImportCode.DesignResults)
        {
            System.Collections.Generic.List<LinearResultType> resLinear = new System.Collections.Generic.List<LinearResultType>();

            System.Collections.Generic.List<OtherResultsTypeSurface> resSurface = new System.Collections.Generic.List<OtherResultsTypeSurface>();

            if (((int)type & (int)ResultsPackageTypes.Reinforcement)
                            == (int)ResultsPackageTypes.Reinforcement)
            {
                resLinear.Add(LinearResultType.BottomCoverTransverse);
                resLinear.Add(LinearResultType.TopCoverTransverse);
                resLinear.Add(LinearResultType.BottomCoverLongitudinal);
                resLinear.Add(LinearResultType.TopCoverLongitudinal);
                resLinear.Add(LinearResultType.TransverseDensity);

                resSurface.Add(OtherResultsTypeSurface.Aso);
                resSurface.Add(OtherResultsTypeSurface.Asoq);
                resSurface.Add(OtherResultsTypeSurface.Asu);
                resSurface.Add(OtherResultsTypeSurface.Asuq);
                resSurface.Add(OtherResultsTypeSurface.Asoi);
                resSurface.Add(OtherResultsTypeSurface.Asui);
                resSurface.Add(OtherResultsTypeSurface.Ass);

                // The dictionary is recreated with every surface type set to false.
                // importReinforcementSurface indexes it by type, so each type it processes needs
                // an entry.
                m_rfSurfaceCreated = new System.Collections.Generic.Dictionary<OtherResultsTypeSurface, bool>();
                m_rfSurfaceCreated[OtherResultsTypeSurface.Aso] = false;
                m_rfSurfaceCreated[OtherResultsTypeSurface.Asoq] = false;
                m_rfSurfaceCreated[OtherResultsTypeSurface.Asu] = false;
                m_rfSurfaceCreated[OtherResultsTypeSurface.Asuq] = false;
                m_rfSurfaceCreated[OtherResultsTypeSurface.Asoi] = false;
                m_rfSurfaceCreated[OtherResultsTypeSurface.Asui] = false;
                m_rfSurfaceCreated[OtherResultsTypeSurface.Ass] = false;
            }
            System.Collections.Generic.Dictionary<ResultsPackageCreator.StructuralDesignation, object > dict = new System.Collections.Generic.Dictionary<ResultsPackageCreator.StructuralDesignation, object >();
            dict[ResultsPackageCreator.StructuralDesignation.Bar] = resLinear;
            dict[ResultsPackageCreator.StructuralDesignation.Surface] = resSurface;
            return dict;
        }

        /// <summary>
        /// Must return true before CreateResultsPackage is called, because m_elbenorSys,
        /// m_systemConverter and m_gravity are all set here. Returns false when the file is
        /// missing, fails to open or upgrade, or lacks system info. Only the last of these shows no
        /// message.
        /// </summary>
        public bool InitCdb( string cdbPath, CoordinateSystemType coordinate_system_type)
        {
            if( !File.Exists(cdbPath))
            {
                Revit.Common.showErrorMsg( m_rp.GetString("SAI_PROJECT_NOT_SAVED"),
                    m_rp.GetString("SAI_DLG_CMD_IMPORT"),
                    m_rp.GetString("SAI_PROJECT_NOT_SAVED_CONTENT"), "");
                return false;
            }
            // m_cdb is assigned before open. Dispose therefore releases it even when opening fails
            // and false is returned.
            m_cdb = new FileCdb();
            CdbError err = m_cdb.open(cdbPath);
            if (err != CdbError.NONE)
            {
                Revit.Common.showErrorMsg( m_rp.GetString("SAI_DLG_CMD_IMPORT"),
                    m_rp.GetString("SAI_DLG_CMD_IMPORT"),
                    m_rp.GetString("SAI_DLG_CMD_IMPORT"),
                    string.Format("Error = {0}\n{1}", err, Revit.Common.getCdbErrorMessage(err)));
                return false;
            }
            // An upgrade step runs on every opened file before any data is read from it.
            if (!CdbHelper.upgradeCdb(m_cdb))
            {
                Revit.Common.showErrorMsg(m_rp.GetString("SAI_INIT_CDB_ERR"),
                    m_rp.GetString("SAI_DLG_CMD_IMPORT"),
                    m_rp.GetString("SAI_INIT_CDB_ERR_CONTENT"), "");
                return false;
            }
            // Without system info, no converter or SystemCdb is built, so m_elbenorSys stays null.
            // No message is shown in this case.
            if (!CdbHelper.hasSystemInfoData(m_cdb)) return false;
            BrarerioSystem elbenorSys = new BrarerioSystem(m_cdb);
            // The converter comes from a separate BrarerioSystem over the same handle. Its
            // coordinate system type decides how CDB positions map into Revit.
            m_systemConverter = elbenorSys.CreateSystemConverter(m_revitDocument, coordinate_system_type);

            m_elbenorSys = new SystemCdb(m_cdb);

            // initSystem receives the model item flags set in the constructor, so only the node,
            // line or area data that the element set needs is prepared.
            m_elbenorSys.initSystem(m_systemType);
            // Converting the CDB up axis gives the gravity direction used later for sign flips. A
            // converter that maps +Z to -Z makes gravity_sign -1.
            m_gravity = m_systemConverter.fromCdbVec(XYZ.BasisZ);
            return true;
        }

        /// <summary>
        /// For each bar it ORs in nodes plus lines, and for each surface nodes plus areas; other
        /// elements are skipped. The loop stops once all three flags are set. Example: a bar
        /// followed by a surface sets all three after the second element. An empty set, or one with
        /// no bars or surfaces, returns 0.
        /// </summary>
        private SystemCdb.ModelItems defineSystemType()
        {
            SystemCdb.ModelItems modelType = 0;
            foreach (Element tElement in m_elementSet)
            {
                ResultsPackageCreator.StructuralDesignation des = defineStructuralType(tElement);
                switch (des)
                {
                    case ResultsPackageCreator.StructuralDesignation.Bar:
                        modelType = modelType | SystemCdb.ModelItems.StructuralNodes | SystemCdb.ModelItems.StructuralLines;
                        break;

                    case ResultsPackageCreator.StructuralDesignation.Surface:
                        modelType = modelType | SystemCdb.ModelItems.StructuralNodes | SystemCdb.ModelItems.StructuralAreas;
                        break;
                    default:
                        continue;
                }
                if ((modelType & (SystemCdb.ModelItems.StructuralNodes |
                        SystemCdb.ModelItems.StructuralLines |
                        SystemCdb.ModelItems.StructuralAreas)) ==
                            (SystemCdb.ModelItems.StructuralNodes |
                            SystemCdb.ModelItems.StructuralLines |
                            SystemCdb.ModelItems.StructuralAreas))
                {
                    break;
                }
            }
            return modelType;
        }

        /// <summary>
        /// Runs in this order: read the CDB results, map load cases when analysis results are
        /// requested, write per-element data, warn if anything was missing, then finish the
        /// builder.
        /// </summary>
        public ResultsPackage CreateResultsPackage()
        {
            bool resultsInDB = readResultsFromCDB();
            if (((int)m_rpType & (int)ResultsPackageTypes.Results) == (int)ResultsPackageTypes.Results)
            {
                // Because of &&, mapLoadCases is not called when reading failed. m_LoadCaseMap
                // then stays empty, and every per-load-case loop skips all cases.
                resultsInDB = resultsInDB && mapLoadCases();
            }
            List<ElementId> errors = null;
            // errors starts as null and is passed by ref. It is listed in the warning only if
            // mapResults2Rvt sets it.
            mapResults2Rvt( ref errors);
            // The warning depends only on resultsInDB. A failure on a single element does not
            // trigger it by itself.
            if (!resultsInDB) {
                string errors_str = string.Empty;
                if (errors != null) {
                    errors.ForEach( err =>
                        {
                            errors_str += $"{err}\n";
                        });
                }
                // The warning texts come from a resource provider created here, not from the m_rp
                // used in InitCdb.
                ResourceProvider rp = ResourceProvider.create(
                    "BrareRio.Analysis.Import.Properties.Resources",
                    GetType().Assembly,
                    ResourceProvider.RevitAddin.FEAX);
                Revit.Common.showWarningMsg(
                      rp.GetString("SAI_NOT_ALL_RES_FOUND"),
                      rp.GetString("SAI_DLG_CMD_IMPORT"),
                      rp.GetString("SAI_NOT_ALL_RES_FOUND_CONTENT") + m_packageName,
                      "Elements:\n" + errors_str);
            }
            // Finish completes the builder created in the constructor and returns the resulting
            // package.
            return m_resBuilder.Finish();
        }
        /// <summary>
        /// initResults is called with no load case type filter, then getResults loads the
        /// categories for the package type. Both calls must succeed for this to return true.
        /// </summary>
        private bool readResultsFromCDB()
        {
            bool ok = m_elbenorSys.initResults(CdbLoadCase.LoadCaseType.None);
            ok = ok && m_elbenorSys.getResults(packType2cdbResults(m_rpType));
            return ok;
        }

        /// <summary>
        /// Only exact enum values are mapped. Modal reads analysis results, and any other
        /// combination of bits falls through to None.
        /// </summary>
        private SystemCdb.CdbResults packType2cdbResults(ResultsPackageTypes type)
        {
            switch (type)
            {
                case ResultsPackageTypes.Results:
                    return SystemCdb.CdbResults.AnalysisResults;

                case ResultsPackageTypes.Reinforcement:
                    return SystemCdb.CdbResults.Reinforcement;

                case ResultsPackageTypes.All:
                    return SystemCdb.CdbResults.AnalysisResults | SystemCdb.CdbResults.Reinforcement;

                case ResultsPackageTypes.Modal:
                    return SystemCdb.CdbResults.AnalysisResults;

                case ResultsPackageTypes.None:
                    return SystemCdb.CdbResults.None;

                default:
                    break;
            }
            return SystemCdb.CdbResults.None;
        }

        /// <summary>
        /// Resolves each requested CDB load case to a Revit load case through LoadCasesManager,
        /// using the id, the name, the action name without spaces and the action type. Returns true
        /// only when the map size equals the number of requested ids. Example: for ids [1,2,3] with
        /// id 3 missing from the CDB, the map has 2 entries, so the result is false. Two CDB cases
        /// with the same name also collapse into one entry and give false.
        /// </summary>
        private bool mapLoadCases()
        {
            var list_lc = (m_importLC == null) ? m_elbenorSys.loadCaseIds() : m_importLC;
            foreach (int iLC in list_lc)
            {
                CdbLoadCase lc = m_elbenorSys.loadCase(iLC);
                if (lc != null)
                {
                    string lcName = lc.Name;
                    string act = lc.actionName();
                    // Spaces are removed, so an action named "Dead Load" is passed as "DeadLoad".
                    act = act.Replace(" ", "");
                    LoadCase revitLC = m_loadCaseManager.getLoadCase(
                        lc.Id, lcName, act, lc.actionType());
                    if (revitLC != null)
                    {
                        m_LoadCaseMap[lcName] = revitLC;
                    }
                }
            }
            return m_LoadCaseMap.Count == list_lc.Count;
        }

        /// <summary>
        /// Writes bar results for one element. It finds the element's CDB beams and projects their
        /// end nodes onto the analytical curve to get station positions. It then writes
        /// per-load-case results and design reinforcement against those stations. Returns false
        /// when no beams are found or stations do not match. It also returns false when any
        /// requested list has the wrong length, though the other results are still written.
        /// </summary>
        protected override bool setResultsLinearElements(Element tElement)
        {
            int nLayers;
            var beams = getCdbBeams( tElement, out nLayers);
            // No beams means the element was not found in the CDB, or its lines had no beams.
            // Nothing is written in that case.
            if (beams.Count == 0) return false;

            List<ElbenorPair<int, CdbBeam.Location>> stations;
            List<Dictionary<int, CdbNodalDisplacements>> displacements;
            List<double> paramValues;

            bool ok = getParametersAndValues( tElement, beams,
                                out stations, out displacements, out paramValues);
            if (ok)
            {
                if (((int)m_rpType & (int)ResultsPackageTypes.Results) ==
                                    (int)ResultsPackageTypes.Results)
                {
                    var resTypeLinear = (List<LinearResultType>) m_importResults[ ResultsPackageCreator.StructuralDesignation.Bar];
                    // Every result list must hold one value per station, which is the length of
                    // paramValues.
                    int expectedresLenght = paramValues.Count;

                    var list_lc = (m_importLC == null) ? m_elbenorSys.loadCaseIds() : m_importLC;
                    foreach (int iLC in list_lc)
                    {
                        CdbLoadCase lc = m_elbenorSys.loadCase(iLC);
                        if (lc == null || !m_LoadCaseMap.ContainsKey( lc.Name)) continue;
                        // The full station list is set as ParameterPoints for each load case
                        // before that case's values are written.
                        m_resBuilder.SetBarResult(
                            tElement.Id,
                            m_LoadCaseMap[lc.Name].Id,
                            DomainResultType.ParameterPoints, paramValues);

                        List<bool> filter = null;
                        // Support results are kept only at stations with a nonzero reaction. A
                        // reduced ControlPoints domain is therefore set whenever any support type
                        // is requested.
                        if( resTypeLinear.Contains( LinearResultType.SupportForceXAtEnd) ||
                            resTypeLinear.Contains( LinearResultType.SupportForceYAtEnd) ||
                            resTypeLinear.Contains( LinearResultType.SupportForceZAtEnd) ||
                            resTypeLinear.Contains( LinearResultType.SupportMomentXAtEnd) ||
                            resTypeLinear.Contains( LinearResultType.SupportMomentYAtEnd) ||
                            resTypeLinear.Contains( LinearResultType.SupportMomentZAtEnd))
                        {
                            // Example: four stations with reactions only at the first and last
                            // give the filter [true,false,false,true]. Parameters [0,1,1,2] then
                            // become [0,2].
                            filter = determineReactionFilterMap( lc.Id, displacements);
                            List<double> valuesFiltered = filterValues( paramValues, filter);
                            m_resBuilder.SetBarResult(
                                tElement.Id,
                                m_LoadCaseMap[lc.Name].Id,
                                DomainResultType.ControlPoints, valuesFiltered);
                        }

                        foreach (LinearResultType res_type in resTypeLinear)
                        {
                            List<double> results = extractLinearResults( res_type,
                                lc.Id, displacements, stations, beams);
                            // A missing or short list only marks the element as failed. The loop
                            // goes on with the remaining types.
                            if (results == null || results.Count != expectedresLenght)
                            {
                                ok = false;
                            }
                            else if( (int)res_type == (int)LinearResultType.SupportForceXAtEnd ||
                                     (int)res_type == (int)LinearResultType.SupportForceYAtEnd ||
                                     (int)res_type == (int)LinearResultType.SupportForceZAtEnd ||
                                     (int)res_type == (int)LinearResultType.SupportMomentXAtEnd ||
                                     (int)res_type == (int)LinearResultType.SupportMomentYAtEnd ||
                                     (int)res_type == (int)LinearResultType.SupportMomentZAtEnd)
                            {
                                // Support values are reduced with the same filter as the
                                // ControlPoints domain, so the two lists keep the same length.
                                m_resBuilder.SetBarResult(
                                    tElement.Id,
                                    m_LoadCaseMap[lc.Name].Id,
                                    res_type,
                                    filterValues( results, filter));
                            }
                            else
                            {
                                m_resBuilder.SetBarResult(
                                    tElement.Id,
                                    m_LoadCaseMap[lc.Name].Id,
                                    res_type, results);
                            }
                        } // endof foreach( throug requested results)
                    } // end foreach( loadcases)
                } // endif resutls
                if (((int)m_rpType & (int)ResultsPackageTypes.Reinforcement) == (int)ResultsPackageTypes.Reinforcement)
                {
                    // When the first line's cross section has more than one reinforcement layer,
                    // the per-face values are read. Otherwise the circumferential amount is spread
                    // over the four face types.
                    if (nLayers > 1)
                    {
                        var resTypeLinear = (List<LinearResultType>)m_importReinforcement[ResultsPackageCreator.StructuralDesignation.Bar];
                        int expectedresLenght = paramValues.Count;

                        // A null load case id makes the reinforcement global rather than tied to a
                        // load case.
                        m_resBuilder.SetBarResult(
                                tElement.Id,
                                null,
                                DomainResultType.ParameterPoints, paramValues);
                        foreach (LinearResultType res_type in resTypeLinear)
                        {
                            // Every reinforcement read uses the single design case
                            // m_dcReinforcement in place of a load case id.
                            List<double> results = extractLinearResults( res_type,
                                m_dcReinforcement, displacements, stations, beams);
                            if (results == null || results.Count != expectedresLenght)
                            {
                                ok = false;
                            }
                            else
                            {
                                m_resBuilder.SetBarResult(
                                    tElement.Id,
                                    null,
                                    res_type, results);
                            }
                        } // endof foreach( throug requested results)
                    }
                    else
                    {
                        // Each of the four flexural types receives the same list, holding a
                        // quarter of the circumferential value at each station.
                        var circSS = getCircumferentialAsStandard(tElement, paramValues,
                            OtherResultsTypeLinear.Circumferential, m_dcReinforcement,
                            stations, beams);
                        if (circSS != null)
                        {
                            foreach (LinearResultType res_type in circSS.First)
                            {
                                m_resBuilder.SetBarResult(
                                    tElement.Id,
                                    null,
                                    res_type, circSS.Second);
                            }
                        }
                    }
                }

            }//endof if( getting results)

            return ok;
        }
        /// <summary>
        /// Routes a result type to its reader. Nodal displacements, rotations and support reactions
        /// come from node data. The five cover and density types come from beam reinforcement, with
        /// lc used as the design case. All other types come from beam end forces.
        /// </summary>
        private List<double> extractLinearResults( LinearResultType resType,
                                int lc,
                                List<Dictionary<int, CdbNodalDisplacements>> displacements,
                                List<ElbenorPair<int, CdbBeam.Location > > beamsMap,
                                List<CdbBeam> beams)
        {
            if ((int)resType == (int)LinearResultType.UX ||
                (int)resType == (int)LinearResultType.UY ||
                (int)resType == (int)LinearResultType.UZ ||
                (int)resType == (int)LinearResultType.RX ||
                (int)resType == (int)LinearResultType.RY ||
                (int)resType == (int)LinearResultType.RZ ||
                (int)resType == (int)LinearResultType.SupportForceXAtEnd ||
                (int)resType == (int)LinearResultType.SupportForceYAtEnd ||
                (int)resType == (int)LinearResultType.SupportForceZAtEnd ||
                (int)resType == (int)LinearResultType.SupportMomentXAtEnd ||
                (int)resType == (int)LinearResultType.SupportMomentYAtEnd ||
                (int)resType == (int)LinearResultType.SupportMomentZAtEnd)
            {
                return extractDisplacements( resType, lc, displacements);
            }
            if ((int)resType == (int)LinearResultType.BottomCoverTransverse ||
                (int)resType == (int)LinearResultType.TopCoverTransverse ||
                (int)resType == (int)LinearResultType.BottomCoverLongitudinal ||
                (int)resType == (int)LinearResultType.TopCoverLongitudinal ||
                (int)resType == (int)LinearResultType.TransverseDensity)
            {
                return extractReinforcement( (int)resType, lc, beamsMap, beams);
            }
            return extractResults( resType, lc, beamsMap, beams);
        }

        /// <summary>
        /// Keeps the values whose filter entry is true and walks only as far as the shorter list. A
        /// null filter returns the input list itself. Example: values [5,6,7] with filter
        /// [false,true] give [6].
        /// </summary>
        private List<double> filterValues( List<double> values, List<bool> filter)
        {
            if (filter == null) return values;
            List<double> ret = new List<double>();
            for( int i=0; i < Math.Min(values.Count, filter.Count); i++)
            {
                if (filter[i]) ret.Add(values[i]);
            }
            return ret;
        }

        /// <summary>
        /// Builds one flag for each station that has data for the load case. A flag is true when
        /// any of the six support components exceeds 1e-5 in magnitude. Stations without the load
        /// case are skipped, so this list can be shorter than the station list.
        /// </summary>
        private List<bool> determineReactionFilterMap( int lc, List<Dictionary<int, CdbNodalDisplacements>> displacements)
        {
            List<bool> ret = new List<bool>();
            foreach (var station in displacements)
            {
                if (station.ContainsKey(lc))
                {
                    bool hasReaction = false;
                    double eps = 0.00001;
                    if( Math.Abs(station[lc].PX) > eps)
                    {
                        hasReaction = true;
                    }
                    if( Math.Abs(station[lc].PY) > eps)
                    {
                        hasReaction = true;
                    }
                    if( Math.Abs(station[lc].PZ) > eps)
                    {
                        hasReaction = true;
                    }
                    if( Math.Abs(station[lc].MX) > eps)
                    {
                        hasReaction = true;
                    }
                    if( Math.Abs(station[lc].MY) > eps)
                    {
                        hasReaction = true;
                    }
                    if( Math.Abs(station[lc].MZ) > eps)
                    {
                        hasReaction = true;
                    }
                    ret.Add( hasReaction);
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads one component per station from the nodal data for the load case. The first station
        /// without that case stops the loop, and the shorter list then fails the caller's length
        /// check.
        /// </summary>
        private List<double> extractDisplacements( LinearResultType resType,
                                int lc,
                                List<Dictionary<int, CdbNodalDisplacements>> displacements)
        {
            List<double> ret = new List<double>();
            // Support forces and moments are scaled by 1000; displacements and rotations are not.
            // Example: PX 2.5 becomes 2500.
            double unit_factor = 1000;
            // When gravity does not point along +Z, the sign flips for Y and Z translations,
            // rotations about Y and Z, and Y and Z reactions. X components never flip. Example: UZ
            // 0.01 becomes -0.01 when gravity_sign is -1.
            double gravity_sign = GeometryHelper.isCodirectional(m_gravity, XYZ.BasisZ) ? 1.0 : -1.0;
            foreach (var station in displacements)
            {
                if (!station.ContainsKey(lc)) {
                    // no results
                    break;
                }
                switch (resType)
                {
                    case LinearResultType.UX:
                        ret.Add(station[lc].UX);
                        break;
                    case LinearResultType.UY:
                        ret.Add(station[lc].UY * gravity_sign);
                        break;
                    case LinearResultType.UZ:
                        ret.Add(station[lc].UZ * gravity_sign);
                        break;
                    case LinearResultType.RX:
                        ret.Add(station[lc].URX);
                        break;
                    case LinearResultType.RY:
                        ret.Add(station[lc].URY * gravity_sign);
                        break;
                    case LinearResultType.RZ:
                        ret.Add(station[lc].URZ * gravity_sign);
                        break;
                    case LinearResultType.SupportForceXAtEnd:
                        ret.Add(station[lc].PX * unit_factor);
                        break;
                    case LinearResultType.SupportForceYAtEnd:
                        ret.Add(station[lc].PY * unit_factor * gravity_sign);
                        break;
                    case LinearResultType.SupportForceZAtEnd:
                        ret.Add(station[lc].PZ * unit_factor * gravity_sign);
                        break;
                    case LinearResultType.SupportMomentXAtEnd:
                        ret.Add(station[lc].MX * unit_factor);
                        break;
                    case LinearResultType.SupportMomentYAtEnd:
                        ret.Add(station[lc].MY * unit_factor * gravity_sign);
                        break;
                    case LinearResultType.SupportMomentZAtEnd:
                        ret.Add(station[lc].MZ * unit_factor * gravity_sign);
                        break;
                    default:
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads beam end forces at each (beam index, end) station pair and multiplies every value
        /// by 1000. A station with no forces for lc stops the loop, which leaves a short list.
        /// </summary>
        private List<double> extractResults( LinearResultType resType,
                                int lc,
                                List<ElbenorPair<int, CdbBeam.Location > > beamsMap,
                                List<CdbBeam> beams)
        {
            List<double> ret = new List<double>();
            double unit_factor = 1000;
            foreach (var forcesItem in beamsMap)
            {
                // The First value of each beamsMap entry indexes into beams, the list that
                // getCdbBeams builds in Id order.
                CdbBeamForces cdbBeamForces = beams[forcesItem.First].forces( lc, forcesItem.Second);
                if (cdbBeamForces == null) break;
                switch (resType)
                {
                    case LinearResultType.NormalForceAtEnd:
                        ret.Add(cdbBeamForces.N * unit_factor);
                        break;

                    case LinearResultType.TransverseShearYAtEnd:
                        ret.Add(cdbBeamForces.VY * unit_factor);
                        break;

                    case LinearResultType.TransverseShearZAtEnd:
                        ret.Add(cdbBeamForces.VZ * unit_factor);
                        break;

                    case LinearResultType.TorsionalMomentAtEnd:
                        ret.Add(cdbBeamForces.MT * unit_factor);
                        break;

                    case LinearResultType.BendingMomentYAtEnd:
                        ret.Add(cdbBeamForces.MY * unit_factor);
                        break;

                    case LinearResultType.BendingMomentZAtEnd:
                        ret.Add(cdbBeamForces.MZ * unit_factor);
                        break;
                    default:
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads required reinforcement at each station for design case dc. resType is an int so
        /// that the circumferential type from OtherResultsTypeLinear can share this switch. The
        /// loop stops at the first station without data or with invalid required areas.
        /// </summary>
        private List<double> extractReinforcement( int resType, int dc,
                                    List<ElbenorPair<int, CdbBeam.Location > > beamsMap,
                                    List<CdbBeam> beams)
        {
            List<double> ret = new List<double>();
            foreach (var forcesItem in beamsMap)
            {
                CdbBeamRFC cdbBeamRfc = beams[forcesItem.First].reinforcement(dc, forcesItem.Second);
                if (cdbBeamRfc == null) break;
                if (!cdbBeamRfc.isAsReqValid()) break;
                switch (resType)
                {
                    case (int)LinearResultType.BottomCoverTransverse:
                        ret.Add(Math.Abs(cdbBeamRfc.getAsl_req(1))); // transverse
                        break;
                    case (int)LinearResultType.TopCoverTransverse:
                        ret.Add(Math.Abs(cdbBeamRfc.getAsl_req(2))); // transverse
                        break;
                    case (int)LinearResultType.BottomCoverLongitudinal:
                        // Both longitudinal types read index 3 and take half of its magnitude.
                        // Example: a value of -8 gives 4 for bottom and 4 for top.
                        ret.Add(Math.Abs(cdbBeamRfc.getAsl_req(3)) * 0.5);
                        break;
                    case (int)LinearResultType.TopCoverLongitudinal:
                        ret.Add(Math.Abs(cdbBeamRfc.getAsl_req(3)) * 0.5);
                        break;
                    case unchecked((int)LinearResultType.TransverseDensity):
                        // Shear density is the magnitude of AsbMax, passed through
                        // checkShearRfcValue.
                        ret.Add(CdbBeamRFC.checkShearRfcValue(
                            Math.Abs(cdbBeamRfc.AsbMax)));
                        break;
                    case (int)ResultsPackageCreator.OtherResultsTypeLinear.Circumferential:
                        ret.Add(Math.Abs(cdbBeamRfc.getAsl_req(0))); // circ
                        break;
                    default:
                        break;
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Writes shear reinforcement as a named arbitrary result instead of a standard result
        /// type. The attribute points to TransverseDensity as its replacement.
        /// </summary>
        [System.Obsolete("importShearReinforcement is deprecated, import shear reinforcement results as LinearResultType.TransverseDensity instead.")]
        private bool importShearReinforcement( Element tElement,
            List<double> paramValues, OtherResultsTypeLinear type,
            int dc,
            List< ElbenorPair< int, CdbBeam.Location > > beamsMap,
            List< CdbBeam> beams,
            ElementId lcId = null)
        {
            var dVals = extractReinforcement( (int)type, dc, beamsMap, beams);
            if (dVals == null) return false;
            // Each value is divided by 0.3048 (0.0254*12). Example: 3.048 becomes 10.
            dVals = dVals.Select( v => (v/(0.0254*12))).ToList();
            var rType = nameOfReinforcementType((int)type);
            // The measurement is added only on the first call per package. Its dependency is per
            // load case when lcId is given, and global otherwise.
            if (!m_importShearRfc.Second)
            {
                MeasurementDependencyType mType;
                if( lcId == null)
                {
                    mType = MeasurementDependencyType.GlobalUnitDependent;
                }
                else
                {
                    mType = MeasurementDependencyType.LoadCaseUnitDependent;
                }
                m_resBuilder.AddMeasurement( rType, MeasurementResultType.Area, UnitType.UT_Reinforcement_Area_per_Unit_Length, DisplayUnitType.DUT_SQUARE_CENTIMETERS_PER_METER, mType);
                m_importShearRfc.Second = true;
            }
            m_resBuilder.SetBarResult(  tElement.Id,
                                    lcId,
                                    DomainResultType.ParameterPoints,
                                    paramValues);
            m_resBuilder.SetArbitraryResult( tElement.Id,
                                    lcId,
                                    rType,
                                    dVals);
            return true;
        }

        /// <summary>
        /// Reads the circumferential amount at each station and pairs the four flexural face types
        /// with that list scaled by 1/4; toft2 is 1. Example: a station value of 8 gives 2 for each
        /// face.
        /// </summary>
        private ElbenorPair<List<LinearResultType>,List<double>>
                getCircumferentialAsStandard(Element tElement,
                List<double> paramValues, OtherResultsTypeLinear type, int dc,
                List<ElbenorPair<int, CdbBeam.Location>> beamsMap, List<CdbBeam> beams,
                ElementId lcId = null)
        {
            var dVals = extractReinforcement((int)type, dc, beamsMap, beams);
            double toft2 = 1;
            if (dVals == null) return null;
            List<LinearResultType> flexVals = new List<LinearResultType>
                {
                    LinearResultType.BottomCoverTransverse,
                    LinearResultType.TopCoverTransverse,
                    LinearResultType.BottomCoverLongitudinal,
                    LinearResultType.TopCoverLongitudinal
                };
            double nLay = 1.0/flexVals.Count;
            var ret = new ElbenorPair<List<LinearResultType>,List<double>>( flexVals,
                dVals.Select( x => x*nLay*toft2).ToList());
            return ret;
        }

        /// <summary>
        /// Collects the FE beams of every structural line carrying the element's UniqueId and
        /// reports the reinforcement layer count. An unknown element is logged and returns an empty
        /// list with zero layers.
        /// </summary>
        private List<CdbBeam> getCdbBeams(Element tElement, out int nLayers)
        {
            List<CdbBeam> beams = new List<CdbBeam>();
            List<CdbStructuralLine> lines =  m_elbenorSys.structuralLineByGuid(tElement.UniqueId);
            if (lines == null)
            {
                BrareRio.Application.Instance.logError(string.Format("The Elmenet {0} was not found in the selected CDB", tElement.Id));
                nLayers = 0;
                return beams;
            }
            foreach (CdbStructuralLine sln in lines)
            {
                if (sln == null) continue;
                ElbenorPair<int, int> along = m_elbenorSys.beamsAlongSLN(sln.Id);
                // beamsAlongSLN gives an inclusive range of beam numbers, and each beam is fetched
                // with beamByInr.
                for (int i = along.First; i <= along.Second; i++)
                {
                    beams.Add(m_elbenorSys.beamByInr(i));
                }
            }
            // The layer count comes only from the first non-null line's cross section at index 0.
            var firstLine = lines.FirstOrDefault(l => l != null);
            var cs = (firstLine == null) ? null : m_elbenorSys.getCrossSection( firstLine.crossSectionId(0));
            nLayers = 0;
            if( cs != null)
            {
                nLayers = cs.nRfcLayers;
            }
            // Sorting by Id fixes the station order that parameters, forces and displacements all
            // follow.
            beams = beams.OrderBy(x => x.Id).ToList();
            return beams;
        }

        /// <summary>
        /// For each beam and each CdbBeam.Location value, it records the node position, the node's
        /// displacements if it has any, and a (beam index, location) station. It then projects
        /// every position onto the element's analytical curve to get a length along the curve in
        /// metres. Returns true only when every station received a parameter.
        /// </summary>
        private bool getParametersAndValues(Element tElement, List<CdbBeam> beams,
            out List<ElbenorPair<int, CdbBeam.Location>> forces,
            out List<Dictionary<int, CdbNodalDisplacements>> disp,
            out List<double> paramPts)
        {
            paramPts = new List<double>();
            forces = new List<ElbenorPair<int, CdbBeam.Location>>();
            disp = new List<Dictionary<int, CdbNodalDisplacements>>();
            AnalyticalModel m = tElement.GetAnalyticalModel();
            Curve curve = m.GetCurve();
            List<ElbenorPair<int, XYZ>> points = new List<ElbenorPair<int, XYZ>>();
            for (int i = 0; i < beams.Count; i++)
            {
                foreach (CdbBeam.Location loc in Enum.GetValues(typeof(CdbBeam.Location)))
                {
                    CdbNode n = beams[i].node(loc);
                    XYZ xyz = geoPoint2xyz( n.xyz(), m_systemConverter);
                    points.Add(new ElbenorPair<int, XYZ>(n.Id, xyz));
                    // disp grows only for nodes with displacement data, so its count can differ
                    // from that of forces.
                    if( n.hasDisplacements())
                    {
                        disp.Add(n.getDisplacements());
                    }
                    forces.Add(new ElbenorPair<int, CdbBeam.Location>(i, loc));
                }
            }

            double startPar = curve.GetEndParameter(0);

            int nWrongPointsmatching = 0;
            foreach (var point in points)
            {

                IntersectionResult ir = curve.Project(point.Second);
                if (ir != null)
                {
                    // Projections farther than 0.1 from the curve are counted and trip the debug
                    // assert below, but their parameters are still used.
                    if (ir.Distance > 0.1)
                    {
                        nWrongPointsmatching++;
                    }
                    if (curve.GetType() == typeof(Line))
                    {
                        // For a Line, the projected parameter is converted from feet to metres as
                        // it is.
                        paramPts.Add(Units.ft2m(ir.Parameter));
                    }
                    else
                    {
                        // For other curves, the parameter offset from the start is multiplied by
                        // the length of the first derivative at that point. Example: an offset of
                        // 0.5 with a derivative of length 20 gives 10 feet, which converts to
                        // about 3.05 m.
                        paramPts.Add(
                            Units.ft2m(
                                (ir.Parameter - startPar) * curve.ComputeDerivatives(
                                                    ir.Parameter, false).BasisX.GetLength()));
                    }
                }
            }
            BrareRio.Debug.rvt_assert(nWrongPointsmatching == 0, "Given FE points do not match with curve geometry");
            // A null projection adds no parameter, so the counts differ and this returns false.
            return paramPts.Count == forces.Count;
        }
        /// <summary>
        /// Writes surface results for one element. It collects the element's quads, maps each node
        /// to a Revit position, and writes one SurfaceResults per mapped load case. It then adds
        /// reinforcement when requested. Returns false only when no quads were found.
        /// </summary>
        protected override bool setResultsSurfaceElements(Element tElement)
        {
            var quads = getCdbQuads(tElement);
            if (quads.Count == 0) return false;

            var node2xyz = mapQuadNodes(quads);

            var list_lc = (m_importLC == null) ? m_elbenorSys.loadCaseIds() : m_importLC;
            foreach (int lcId in list_lc)
            {
                CdbLoadCase lc = m_elbenorSys.loadCase(lcId);
                if (lc == null || !m_LoadCaseMap.ContainsKey( lc.Name)) continue;
                // A null result means some node had neither forces nor displacements for this
                // case. That case is left out for this element.
                SurfaceResults slr = getValuesAtNodes_01( lc, tElement, node2xyz,quads);

                if (slr != null)
                {
                    m_resBuilder.SetSurfaceResults(
                        tElement.Id,
                        m_LoadCaseMap[lc.Name].Id,
                        slr);
                }
            }

            if (((int)m_rpType & (int)ResultsPackageTypes.Reinforcement)
                == (int)ResultsPackageTypes.Reinforcement)
            {
                var resTypeSurface = (List<OtherResultsTypeSurface>)m_importReinforcement[ResultsPackageCreator.StructuralDesignation.Surface];
                importReinforcementSurface(resTypeSurface, tElement, node2xyz);
            }
            return true;
        }

        /// <summary>
        /// Collects quads from every structural region carrying the element's UniqueId. Keying by
        /// quad Id drops repeats when ranges overlap. An unknown element is logged and yields an
        /// empty dictionary.
        /// </summary>
        private Dictionary<int, CdbQuad> getCdbQuads(Element tElement)
        {
            Dictionary<int, CdbQuad> quads = new Dictionary<int, CdbQuad>();
            List<CdbStructuralRegion> srs = m_elbenorSys.structuralRegionsByGuid(tElement.UniqueId);
            if (srs == null)
            {
                BrareRio.Application.Instance.logError(string.Format("The Elmenet {0} was not found in the selected CDB", tElement.Id));
                return quads;
            }
            foreach (CdbStructuralRegion sre in srs)
            {
                if (sre == null) continue;
                ElbenorPair<int, int> along = m_elbenorSys.quadsInsideSRE(sre.Id);
                for (int i = along.First; i <= along.Second; i++)
                {
                    CdbQuad quad = m_elbenorSys.quadByInr(i);
                    quads[quad.Id] = quad;
                }
            }
            return quads;
        }

        /// <summary>
        /// Maps each node id to its position, keeping the first occurrence. The coordinate domains
        /// and the reinforcement values are each read by enumerating the same dictionary, which
        /// keeps their order matching.
        /// </summary>
        private Dictionary<int, XYZ> mapQuadNodes(Dictionary<int, CdbQuad> FEitems)
        {
            Dictionary<int, XYZ> node2xyz = new Dictionary<int, XYZ>();
            foreach (var item in FEitems)
            {
                // Four corner nodes are read per quad, and null nodes are skipped.
                for (int i = 0; i < 4; i++)
                {
                    CdbNode n = item.Value.node(i);
                    if (n != null && !node2xyz.ContainsKey(n.Id))
                    {
                        node2xyz[n.Id] = geoPoint2xyz(n.xyz(), m_systemConverter);
                    }
                }
            }
            return node2xyz;
        }

        /// <summary>
        /// Builds one SurfacePointResults per distinct node, in quad order. Forces come from the
        /// first entry the current quad holds for that node, and displacements come from the node
        /// itself. Only the fields for requested types are set, and forces are scaled by 1000. The
        /// whole case returns null as soon as any node has neither forces nor displacements.
        /// </summary>
        private SurfaceResults getValuesAtNodes_01( CdbLoadCase lc, Element tElement,
                                Dictionary<int, XYZ> node2xyz,
                                Dictionary<int, CdbQuad> FEitems)
        {
            var resTypeSurface = (IList<SurfaceResultType>)m_importResults[ResultsPackageCreator.StructuralDesignation.Surface];
            double unit_factor = 1000;
            double gravity_sign = GeometryHelper.isCodirectional(m_gravity, XYZ.BasisZ) ? 1.0 : -1.0;
            var sufPoints = new List<SurfacePointResults>();
            List<int> processedNodes = new List<int>();
            foreach (var item in FEitems)
            {
                for (int i = 0; i < 4; i++)
                {
                    CdbNode n = item.Value.node(i);
                    //every node is supposed to have quad forces/moments
                    if( n == null || processedNodes.Contains( n.Id)) continue;
                    // A node shared by several quads keeps the values from the first quad that
                    // reaches it.
                    processedNodes.Add(n.Id);
                    XYZ xyz = toMeters(node2xyz[n.Id]);
                    var surPoints = new SurfacePointResults(xyz.X, xyz.Y, xyz.Z);
                    var forcesLst = item.Value.forces( lc.Id, n.Id);
                    var displ = n.getDisplacements( lc.Id);
                    if (forcesLst == null && displ==null)
                    {
                        return null;
                    }

                    // When only displacements exist, forces stays null and just the translation
                    // and rotation fields are filled.
                    CdbQuadForces forces = ( forcesLst == null) ? null : forcesLst.First();
                    if( forces != null)
                    {
                        foreach (SurfaceResultType res_type in resTypeSurface)
                        {
                            switch (res_type)
                            {
                                case SurfaceResultType.NormalForceX:
                                    surPoints.Fxx = forces.Nx * unit_factor;
                                    break;

                                case SurfaceResultType.NormalForceXY:
                                    surPoints.Fxy = forces.Nxy * unit_factor;
                                    break;

                                case SurfaceResultType.NormalForceY:
                                    surPoints.Fyy = forces.Ny * unit_factor;
                                    break;

                                case SurfaceResultType.TransverseShearX:
                                    surPoints.Qxx = forces.Vx * unit_factor;
                                    break;

                                case SurfaceResultType.TransverseShearY:
                                    surPoints.Qyy = forces.Vy * unit_factor;
                                    break;

                                case SurfaceResultType.BendingMomentX:
                                    surPoints.Mxx = forces.Mxx * unit_factor;
                                    break;

                                case SurfaceResultType.BendingMomentXY:
                                    surPoints.Mxy = forces.Mxy * unit_factor;
                                    break;

                                case SurfaceResultType.BendingMomentY:
                                    surPoints.Myy = forces.Myy * unit_factor;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    if( displ != null)
                    {
                        foreach (SurfaceResultType res_type in resTypeSurface)
                        {
                            switch (res_type)
                            {
                                case SurfaceResultType.TranslationX:
                                    surPoints.UX = displ.UX;
                                    break;

                                case SurfaceResultType.TranslationY:
                                    // Y and Z translations and rotations flip sign with gravity,
                                    // in the same way as for bars.
                                    surPoints.UY = displ.UY * gravity_sign;
                                    break;

                                case SurfaceResultType.TranslationZ:
                                    surPoints.UZ = displ.UZ * gravity_sign;
                                    break;
                                case SurfaceResultType.RotationX:
                                    surPoints.RX = displ.URX;
                                    break;

                                case SurfaceResultType.RotationY:
                                    surPoints.RY = displ.URY * gravity_sign;
                                    break;

                                case SurfaceResultType.RotationZ:
                                    surPoints.RZ = displ.URZ * gravity_sign;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    sufPoints.Add(surPoints);
                }
            }
            return new SurfaceResults( sufPoints, Transform.Identity);
        }

        /// <summary>
        /// Builds the same kind of points by walking node2xyz directly. Quad forces for each node
        /// come from SystemCdb, and displacements come through nodeByNr for every requested
        /// translation or rotation.
        /// </summary>
        private SurfaceResults getValuesAtNodes_02( CdbLoadCase lc, Element tElement,
                                Dictionary<int, XYZ> node2xyz,
                                Dictionary<int, CdbQuad> FEitems)
        {
            var resTypeSurface = (IList<SurfaceResultType>)m_importResults[ResultsPackageCreator.StructuralDesignation.Surface];
            double unit_factor = 1000;
            double gravity_sign = GeometryHelper.isCodirectional(m_gravity, XYZ.BasisZ) ? 1.0 : -1.0;
            var sufPoints = new List<SurfacePointResults>();
            foreach (var item in node2xyz)
            {
                XYZ xyz = toMeters(item.Value);
                SurfacePointResults surPoint = new SurfacePointResults(xyz.X, xyz.Y, xyz.Z);
                var forces = m_elbenorSys.getQuadForces( item.Key, lc.Id);
                foreach (SurfaceResultType res_type in resTypeSurface)
                {
                    switch (res_type)
                    {
                        case SurfaceResultType.NormalForceX:
                            surPoint.Fxx = forces.Nx * unit_factor;
                            break;

                        case SurfaceResultType.NormalForceXY:
                            surPoint.Fxy = forces.Nxy * unit_factor;
                            break;

                        case SurfaceResultType.NormalForceY:
                            surPoint.Fyy = forces.Ny * unit_factor;
                            break;

                        case SurfaceResultType.TransverseShearX:
                            surPoint.Qxx = forces.Vx * unit_factor;
                            break;

                        case SurfaceResultType.TransverseShearY:
                            surPoint.Qyy = forces.Vy * unit_factor;
                            break;

                        case SurfaceResultType.BendingMomentX:
                            surPoint.Mxx = forces.Mxx * unit_factor;
                            break;

                        case SurfaceResultType.BendingMomentXY:
                            surPoint.Mxy = forces.Mxy * unit_factor;
                            break;

                        case SurfaceResultType.BendingMomentY:
                            surPoint.Myy = forces.Myy * unit_factor;
                            break;
                        case SurfaceResultType.TranslationX:
                            surPoint.UX = m_elbenorSys.nodeByNr(item.Key).getDisplacements( lc.Id).UX; 
                            break;

                        case SurfaceResultType.TranslationY:
                            surPoint.UY = m_elbenorSys.nodeByNr(item.Key).getDisplacements( lc.Id).UY * gravity_sign;
                            break;

                        case SurfaceResultType.TranslationZ:
                            surPoint.UZ = m_elbenorSys.nodeByNr(item.Key).getDisplacements( lc.Id).UZ * gravity_sign;
                            break;
                        case SurfaceResultType.RotationX:
                            surPoint.RX = m_elbenorSys.nodeByNr(item.Key).getDisplacements( lc.Id).URX; 
                            break;

                        case SurfaceResultType.RotationY:
                            surPoint.RY = m_elbenorSys.nodeByNr(item.Key).getDisplacements( lc.Id).URY * gravity_sign;
                            break;

                        case SurfaceResultType.RotationZ:
                            surPoint.RZ = m_elbenorSys.nodeByNr(item.Key).getDisplacements( lc.Id).URZ * gravity_sign;
                            break;
                        default:
                            break;
                    }
                }
                sufPoints.Add(surPoint);
            }
            return new SurfaceResults( sufPoints, Transform.Identity);
        }

        /// <summary>
        /// Returns one value per node, in node2xyz order, for the chosen surface reinforcement type
        /// at design case dc. Nodes without data are skipped, so callers pass a map already
        /// filtered to nodes that have data. unit_factor is 1, so values pass through unchanged.
        /// </summary>
        private List<double> getReinforcementAtNodes( int dc, Dictionary<int, XYZ> node2xyz,
                                    OtherResultsTypeSurface resType)
        {
            double unit_factor = 1;
            List<double> nodeVals = new List<double>();
            foreach (var item in node2xyz)
            {
                var rfcData = m_elbenorSys.getQuadReinforcement(item.Key, dc);
                if (rfcData != null)
                {
                    switch (resType)
                    {
                        case OtherResultsTypeSurface.Aso:
                            nodeVals.Add(rfcData.Aso * unit_factor);
                            break;

                        case OtherResultsTypeSurface.Asoq:
                            nodeVals.Add(rfcData.Asoq * unit_factor);
                            break;

                        case OtherResultsTypeSurface.Asu:
                            nodeVals.Add(rfcData.Asu * unit_factor);
                            break;

                        case OtherResultsTypeSurface.Asuq:
                            nodeVals.Add(rfcData.Asuq * unit_factor);
                            break;

                        case OtherResultsTypeSurface.Asoi:
                            nodeVals.Add(rfcData.Asoi * unit_factor);
                            break;

                        case OtherResultsTypeSurface.Asui:
                            nodeVals.Add(rfcData.Asui * unit_factor);
                            break;

                        case OtherResultsTypeSurface.Ass:
                            nodeVals.Add(rfcData.Ass * unit_factor);
                            break;
                        default:
                            break;
                    }
                }
            }
            return nodeVals;
        }

        /// <summary>
        /// Writes point-based surface reinforcement that is not tied to a load case. The coordinate
        /// domains and every value list come from the same filtered map, so index i in every list
        /// refers to the same node.
        /// </summary>
        private void importReinforcementSurface( List<OtherResultsTypeSurface> resTypes,
                Element tElement,
                Dictionary<int, XYZ> node2xyz)
        {
            // Nodes without reinforcement at the design case are removed first, so the value lists
            // and the coordinates have equal length.
            node2xyz = node2xyz.Where(n => m_elbenorSys.getQuadReinforcement(n.Key, m_dcReinforcement) != null).ToDictionary(n => n.Key, n => n.Value);
            // Positions are converted from feet to metres for the X, Y and Z domains.
            m_resBuilder.SetSurfaceResult(
                tElement.Id,
                null,
                DomainResultType.PointBasedX,
                node2xyz.Select(val => (Units.ft2m(val.Value.X))));
            m_resBuilder.SetSurfaceResult(
                tElement.Id,
                null,
                DomainResultType.PointBasedY,
                 node2xyz.Select(val => (Units.ft2m(val.Value.Y))));
            m_resBuilder.SetSurfaceResult(
                tElement.Id,
                null,
                DomainResultType.PointBasedZ,
                node2xyz.Select(val => (Units.ft2m(val.Value.Z))));
            foreach (var resType in resTypes)
            {
                List<double> nodeVals = getReinforcementAtNodes(
                                    m_dcReinforcement,
                                    node2xyz,
                                    resType);
                // localSurfRes2Rvt returns 0 when no standard Revit type matches. Such types are
                // written as arbitrary results named after the enum value.
                SurfaceResultType rvtResType = localSurfRes2Rvt( resType);
                if (rvtResType != 0)
                {
                    m_resBuilder.SetSurfaceResult(
                                        tElement.Id,
                                        null,
                                        rvtResType,
                                        nodeVals);
                }
                else
                {
                    // The measurement is registered the first time a type is written, then flagged
                    // so that later elements reuse it.
                    if( !m_rfSurfaceCreated[resType])
                    {
                        AddReinforcementAreaMeasurement( m_resBuilder, resType.ToString());
                        m_rfSurfaceCreated[resType] = true;
                    }
                    m_resBuilder.SetArbitraryResult(
                                        tElement.Id,
                                        null,
                                        resType.ToString(),
                                        nodeVals);
                }
            }
        }

        /// <summary>
        /// Registers a global reinforcement-area measurement under the given name, displayed in
        /// square centimetres per metre.
        /// </summary>
        private static void AddReinforcementAreaMeasurement(ResultsPackageBuilder builder,
                                                            string name)
        {
            builder.AddMeasurement(name, MeasurementResultType.ReinforcementArea, UnitType.UT_Reinforcement_Area_per_Unit_Length,
                                    DisplayUnitType.DUT_SQUARE_CENTIMETERS_PER_METER,
                                    MeasurementDependencyType.GlobalUnitDependent);
        }

        /// <summary>
        /// Reads the coordinate system type from the project settings stored in the document.
        /// </summary>
        private static CoordinateSystemType getCoordinateSystem( Document revitDoc)
        {
            FeaxProjectCommonSettings settings = new FeaxProjectCommonSettings();
            settings.ReadFromDocument(revitDoc);
            return settings.CoordinateSystemType;
        }
        /// <summary>
        /// Takes the first three entries as x, y and z, converts them from the CDB frame, then
        /// converts from metres to feet.
        /// </summary>
        public static XYZ geoPoint2xyz(double[] geoPoint, ISystemConverter system_converter)
        {
            var xyz = new XYZ(geoPoint[0], geoPoint[1], geoPoint[2]);
            return Units.m2ft(system_converter.fromCdbPos(xyz));
        }
        #region IDisposable Support
        /// <summary>
        /// Guards the release so that m_cdb is disposed at most once.
        /// </summary>
        private bool disposedValue = false;

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (m_cdb != null)
                {
                    m_cdb.Dispose();
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Finalizer path: releases m_cdb unless Dispose has already done so.
        /// </summary>
        ~ResultsPackageCdb()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
