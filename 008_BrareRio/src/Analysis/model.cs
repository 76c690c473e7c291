/*
 * Exposes a structural analysis database file (*.cdb) to Dynamo through a Model that stores only
 * the file's full path. Most query methods first initialize the license. Each query then opens its
 * own FileCdb at that path and reads it through an AnalysisModel or CrossSectionReader built on
 * the file's index. The results are flattened into nested object lists, or into dictionaries whose
 * keys name the Dynamo outputs; when the file fails to open, the result is simply empty. Instances
 * come from CreateByPath, or from CreateByActiveView, which derives a subsystem database path from
 * the current Revit document and the active view. CreateSubsystem and GetTendons also work against
 * the live Revit document: the first creates a subsystem 3D view for one level, and the second
 * reads project settings and a coordinate transform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.DesignScript.Runtime;
using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using System.Runtime.InteropServices;

using RevitUtils = BrareRio.DBUtils.Parameters;

using DP = BrareRio.DBUtils.Parameters;
using SP = BrareRio.SharedParameter;

using BrareRio.Analysis.Data;
using BrareRio.Analysis.Data.Info;
using BrareRio.DB;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The BrareRio Model
    /// </summary>
    public class Model : IDisposable
    {
        /// <summary>
        /// Set only by the constructor. Every instance query opens a fresh FileCdb at this path on
        /// each call, so the Model keeps no open file between calls. The attribute hides it from
        /// the Dynamo node library.
        /// </summary>
        [IsVisibleInDynamoLibrary(false)]
        public string path { get; private set;}

        #region constructors

        /// <summary>
        /// Do not use any constructors, because of license management
        /// </summary>
        private Model(string databasePath)
        {
            // Any failure during license setup or path resolution is logged. It is then rethrown
            // as one of two fixed messages, and the original exception is not kept as an inner
            // exception.
            try
            {
                // Done before the path is resolved, so a license failure surfaces before any path
                // problem.
                LicenseHandler.InitLicense();
                // FileInfo turns a relative path into an absolute FullName, resolved against the
                // process's current directory.
                System.IO.FileInfo info = new System.IO.FileInfo(databasePath);
                this.path = info.FullName;
            }
            catch(Exception ex)
            {
                // Logs the raw message before it is replaced, because the rethrown exceptions
                // below carry only the fixed text.
                Application.Instance.logMessage(string.Format("Dynamo: Model(): {0}", ex.Message));

                // License failures are recognized only by this substring in the message text.
                // Every other exception falls through to the database message below.
                if (ex.Message.Contains("Unable to acquire license"))
                {
                    throw new Exception("Unable to acquire license!");
                }

                throw new Exception("BrareRio Database *.cdb does not exist!");
            }
        }


        /// <summary>
        /// Hidden from the Dynamo library. Dynamo still uses it to display the node value, giving
        /// text such as "BrareRio.Model Cdb : " followed by the full path.
        /// </summary>
        [IsVisibleInDynamoLibrary(false)]
        public override string ToString()
        {
            return "BrareRio.Model Cdb : " + this.path;
        }

        /// <summary>
        /// Returns the path of the cdb
        /// </summary>
        /// <returns name="path">A path String</returns>
        public string GetPath()
        {
            // Returns the same absolute path the queries open, not necessarily the string the
            // caller passed in.
            return this.path ;
        }

        /// <summary>
        /// Create a Model from the Analysis Model Cdb of the current Subsystem work set
        /// </summary>
        /// <returns name="Model">BrareRio.Analysis.Model Element</returns>
        [IsVisibleInDynamoLibrary(true)]
        public static Model CreateByActiveView()
        {
            // Stays empty until the main system path is read. The method returns null before
            // reaching the constructor when that path is blank.
            string cdbPath = "";
            try
            {
                // The document context is pushed so that MainSystemPathName resolves against the
                // current Revit document. The finally block pops it on every exit, including the
                // early null return.
                Document doc = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
                Application.Instance.pushRevitDocumentContext(doc);

                cdbPath = Application.Instance.MainSystemPathName(doc);
                if (string.IsNullOrWhiteSpace(cdbPath)) return null;

                Autodesk.Revit.DB.View activeView = doc.ActiveView;
                // An empty or missing subsystem name on the active view leaves cdbPath pointing at
                // the main system database.
                RevitUtils.readParameter(activeView, SP.Parameter.BrareRio_SubsystemName, out string value);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // The subsystem databases sit in a sibling folder named after the main file.
                    // For example, dir\main.cdb with the subsystem value L1 becomes
                    // dir\main_subsystems\L1.cdb.
                    string dir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(cdbPath), System.IO.Path.GetFileNameWithoutExtension(cdbPath) + "_subsystems");
                    cdbPath = System.IO.Path.Combine(dir, value) + ".cdb";
                }
            }
            finally
            {
                Application.Instance.popRevitDocumentContext();
            }

            // Constructed after the document context has been popped, so license setup and path
            // resolution run outside it.
            return new Model(cdbPath);
        }

        /// <summary>
        /// Create a Model by connecting to a cdb
        /// </summary>
        /// <param name="filePath">Path to a cdb</param>
        /// <returns></returns>
        public static Model CreateByPath(string filePath)
        {
            // Goes through the private constructor, so the license check and path normalization
            // apply here too.
            return new Model(filePath);
        }
        #endregion

        #region dynamoTools
        /// <summary>
        /// Create a subsystem in the 3D Viewer of RVT by referncing the Level
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        [IsVisibleInDynamoLibrary(true)]
        public static string CreateSubsystem(string level, bool transferLoads = true)
        {
            // Errors found here come back in two ways. A missing level is reported as a returned
            // message string, while every thrown exception is logged and rethrown wrapped with its
            // full ToString text. Callers must therefore check the returned string against the
            // level name they passed in.
            try
            {

                Document doc = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
                UIDocument ui_document = RevitServices.Persistence.DocumentManager.Instance.CurrentUIDocument;

                // Pushed before the builder is created. It is popped in the finally block, which
                // also runs after the early string returns.
                Application.Instance.pushRevitDocumentContext(doc);

                // The builder takes MessageBox.warning as its callback for user-facing warnings.
                SubsystemViewBuilder subsystemViewBuilder = new SubsystemViewBuilder(ui_document, MessageBox.warning);

                // The builder reports not ready until the main 3D system has been analysed. The
                // exception thrown here is caught below and wrapped as "Failure: ...".
                if (!subsystemViewBuilder.IsReady)
                    throw new Exception("The 3D main system must be analysed first!");

                View currentView = ui_document.ActiveGraphicalView;

                // Uses the view's template when it has one. When the id resolves to no View, the
                // active view itself is used. The visibility flags below are read from this view,
                // while the floor collectors filter by the active view's id.
                View view = doc.GetElement(currentView.ViewTemplateId) as View ?? currentView;

                // Lets the builder check whether the view can serve as a subsystem source before
                // any floors are collected.
                SubsystemViewBuilder.PreliminaryCheckViewUsability(view, doc, MessageBox.warning);

                // Names of all non-template 3D views. They are passed to the name proposal so the
                // new subsystem view does not reuse an existing name.
                List<string> usedSystemViewNames = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().
                                                Where(v3 => false == v3.IsTemplate).
                                                Select(v3 => v3.Name).
                                                ToList();

                View3D createdView = null;

                List<Floor> floors = new List<Floor>();

                // Default case
                if (view.AreModelCategoriesHidden && !view.AreAnalyticalModelCategoriesHidden)
                {
                    // When physical model categories are hidden and analytical ones are shown,
                    // floors are found through the visible analytical floor surfaces. Each surface
                    // is mapped back to its physical Floor, and surfaces whose GetElementId is
                    // invalid are skipped.
                    List<AnalyticalModelSurface> as_floors =
                            new FilteredElementCollector(doc, currentView.Id).
                                       OfCategory(BuiltInCategory.OST_FloorAnalytical).
                                       Cast<AnalyticalModelSurface>().
                                       ToList();

                    floors.AddRange(as_floors.Where(f => f.GetElementId() != ElementId.InvalidElementId).
                                              Select(f => doc.GetElement(f.GetElementId())).
                                              Cast<Floor>());
                }
                else
                {
                    // Otherwise the physical Floor elements visible in the active view are used
                    // directly.
                    floors.AddRange(new FilteredElementCollector(doc, currentView.Id).
                                    OfClass(typeof(Floor)).Cast<Floor>());
                }

                // Holds at most one entry, keyed by the requested level name, and only when that
                // level has floors.
                SortedDictionary<string, List<ElementId>> dict = new SortedDictionary<string, List<ElementId>>();


                // Collects every element in the Levels category. The loop below still checks the
                // type, because the category alone is not treated as proof that an element is a
                // Level.
                List<Element> levels = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Levels).ToList();

                // Returns, rather than throws, a message when the document has no levels at all.
                if (levels.Count() == 0)
                    return "Could not find any Autodesk.Revit.DB.Level in Document with the name " + level;

                ElementId levelId = null;

                // Takes the first Level whose name equals the argument exactly, using
                // case-sensitive ordinal string equality. If nothing matches, levelId stays null.
                foreach (Element element in levels)
                {
                    if (element.Name.Equals(level))
                    {
                        if (element is Level)
                        {
                            levelId = element.Id;
                            break;
                        }
                    }

                }



                // Keeps only the collected floors whose LevelId equals the matched level's id.
                List<ElementId> ids = floors.FindAll(f => f.LevelId == levelId).
                                                 Select(f => f.Id).
                                                 ToList();

                // An empty floor list is not stored, so the check below can report the failure.
                if (ids.Count > 0)
                    dict.Add(level, ids);

                // Reached with an empty dictionary when no collected floor lies on the matched
                // level, including when no level matched the name. The text of this message
                // differs from the earlier no-levels message.
                if (dict.Count() == 0)
                    return "Could not find Autodesk.Revit.DB.Level for the name " + level;

                List<ElementId> floorIds;
                // This lookup succeeds whenever execution gets here, because the only possible key
                // is the level name.
                if (dict.TryGetValue(level, out floorIds))
                {
                    // Proposes a view name derived from the level that avoids the names collected
                    // in usedSystemViewNames.
                    string subsystem_name = SubsystemViewBuilder.CreateSubsystemViewnameProposal(level, usedSystemViewNames);

                    // Creates the 3D subsystem view from the level's floors, using the chosen view
                    // as its source. transferLoads is passed through unchanged.
                    createdView = subsystemViewBuilder.CreateSubsystemView(floorIds, subsystem_name, view, transferLoads);
                }

                //inital update
                SubsystemIntegration.UpdateSubsystemPanelItems(doc);
            }
            catch (Exception ex)
            {
                // Logs only the message. The rethrown exception carries the full ToString text,
                // including the stack trace.
                Application.Instance.logMessage(string.Format("Dynamo: CreateSubsystem(): {0}", ex.Message));
                throw new Exception(string.Format("Failure: {0}", ex.ToString()));
            }
            finally
            {
                // Runs on success, on the early string returns and on exceptions, keeping the push
                // and pop balanced.
                Application.Instance.popRevitDocumentContext();
            }

            // On success the input level name is echoed back, which is how a caller tells success
            // apart from the message strings above.
            return level;
        }

        /// <summary>
        /// Static, with an explicit path, so it can be used without a Model instance. Each row is
        /// [Id, Guid, DesignScript Point]. If the file cannot be opened, the result is an empty
        /// list.
        /// </summary>
        [IsVisibleInDynamoLibrary(false)]
        public static List<List<object>> GetStructuralPoints(string cdb_path)
        {
            LicenseHandler.InitLicense();
            List<List<object>> StructuralPointsOut = new List<List<object>>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(cdb_path) == CdbError.Success)
                {
                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {

                        List<StructuralPoint> sp = Model.Data.GetStructuralPointInfos();

                        foreach (StructuralPoint p in sp)
                        {
                            List<object> ptl = new List<object>();
                            ptl.Add(p.Id);
                            ptl.Add(p.Guid);

                            // The point is placed at the center of the structural point's bounding
                            // box, not at a separately stored coordinate.
                            ptl.Add(Autodesk.DesignScript.Geometry.Point.ByCoordinates(p.BoundingBox.Center.X, p.BoundingBox.Center.Y, p.BoundingBox.Center.Z));

                            StructuralPointsOut.Add(ptl);
                        }

                    }
                }
            }
            return StructuralPointsOut;
        }
        /// <summary>
        /// Static like GetStructuralPoints. Each row is only [Id, Guid], with no geometry.
        /// </summary>
        [IsVisibleInDynamoLibrary(false)]
        public static List<List<object>> GetStructuralLines(string cdb_path)
        {
            LicenseHandler.InitLicense();
            List<List<object>> StructuralLinesOut = new List<List<object>>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(cdb_path) == CdbError.Success)
                {
                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {

                        List<StructuralLine> sl = Model.Data.GetStructuralLineInfos();

                        foreach (StructuralLine l in sl)
                        {
                            List<object> line = new List<object>();
                            line.Add(l.Id);
                            line.Add(l.Guid);

                            StructuralLinesOut.Add(line);
                        }

                    }
                }
            }
            return StructuralLinesOut;
        }
        /// <summary>
        /// Reads the instance path. Each row is [Id, Guid], one row per area record.
        /// </summary>
        [IsVisibleInDynamoLibrary(false)]
        public List<List<object>> GetStructuralAreas()
        {
            LicenseHandler.InitLicense();
            List<List<object>> StructuralAreasOut = new List<List<object>>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {

                        List<StructuralArea> sa = Model.Data.GetStructuralAreaInfos();

                        foreach (StructuralArea a in sa)
                        {
                            List<object> area = new List<object>();
                            area.Add(a.Id);
                            area.Add(a.Guid);

                            StructuralAreasOut.Add(area);
                        }
                    }
                }
            }
            return StructuralAreasOut;
        }


        /// <summary>
        /// Concatenates columns, beams, walls and slabs in that order into one list. Each row is
        /// [Id, Guid, Title], and row positions follow that order.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public List<List<object>> GetAllStructuralElements()
        {
            LicenseHandler.InitLicense();
            List<List<object>> AllStructuralElementsOut = new List<List<object>>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {

                        List<StructuralMember> elements = new List<StructuralMember>();
                        elements.AddRange(Model.Data.GetColumnInfos());
                        elements.AddRange(Model.Data.GetBeamInfos());
                        elements.AddRange(Model.Data.GetWallInfos());
                        elements.AddRange(Model.Data.GetSlabInfos());

                        foreach (StructuralMember element in elements)
                        {
                            List<object> element_data = new List<object>();
                            element_data.Add(element.Id);
                            element_data.Add(element.Guid);
                            element_data.Add(element.Title);
                            AllStructuralElementsOut.Add(element_data);
                        }
                    }
                }
            }
            return AllStructuralElementsOut;
        }

        /// <summary>
        /// Iterates the cross-section ids and reads a material with each id. Each row is
        /// [Designation, id, mue, E, G, gam].
        /// </summary>
        public List<List<object>> GetMaterials()
        {
            LicenseHandler.InitLicense();
            List<List<object>> outp = new List<List<object>>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {
                        CrossSectionReader cs_reader = new CrossSectionReader(cdbIO.Index);

                        List<int> ids = cs_reader.GetSectionIds();

                        BrareRio.Analysis.Data.MaterialReader mr = new BrareRio.Analysis.Data.MaterialReader(cdbIO.Index);

                        foreach (int ID in ids)
                        {
                            BrareRio.Analysis.Data.Material mat = mr.ReadMaterial(ID);
                            List<object> matData = new List<object>();
                            matData.Add(mat.Designation);
                            matData.Add(ID);
                            matData.Add(mat.mue);
                            matData.Add(mat.E);
                            matData.Add(mat.G);
                            matData.Add(mat.gam);

                            outp.Add(matData);
                        }
                        // The readers are disposed explicitly here, because they are not created
                        // in using blocks.
                        cs_reader.Dispose();
                        mr.Dispose();
                    }
                }
            }
            return outp;
        }

        /// <summary>
        /// Each row is [Id, Guid, Title, sectionId, StartNode, EndNode, section area A, section
        /// gam]. The section is read once per column.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public List<List<object>> GetStructuralColumns()
        {
            LicenseHandler.InitLicense();
            List<List<object>> outp = new List<List<object>>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {

                        List<StructuralColumn> cols = Model.Data.GetColumnInfos();
                        CrossSectionReader cs_reader = new CrossSectionReader(cdbIO.Index);

                        foreach (StructuralColumn col in cols)
                        {
                            var section = cs_reader.ReadSection(col.sectionId);
                            // The cast to StructuralLine is how the column's StartNode and EndNode
                            // are reached.
                            StructuralLine line = (StructuralLine)col;

                            List<object> element_data = new List<object>();
                            element_data.Add(col.Id);
                            element_data.Add(col.Guid);
                            element_data.Add(col.Title);
                            element_data.Add(col.sectionId);
                            element_data.Add(line.StartNode);
                            element_data.Add(line.EndNode);
                            element_data.Add(section.Physics.A);
                            element_data.Add(section.Physics.gam);
                            outp.Add(element_data);
                        }
                        cs_reader.Dispose();
                    }
                }
            }
            return outp;
        }

        /// <summary>
        /// MultiReturn maps each dictionary key to a Dynamo output port, so the three keys added
        /// below must match these names exactly.
        /// </summary>
        [MultiReturn("Design Elements", "Member Guids", "Design Sections")]
        public Dictionary<String, List<List<object>>> GetDesignElements()
        {

            LicenseHandler.InitLicense();
            Dictionary<String, List<List<object>>> outp = new Dictionary<string, List<List<object>>>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {

                        // Fills three parallel lists: entry i of each list describes the same
                        // design element. If the file cannot be opened, the dictionary has no keys
                        // at all.
                        List<DesignElement> DEs = Model.Data.GetDesignElements();
                        List<List<object>> des = new List<List<object>>();
                        List<List<object>> guids = new List<List<object>>();
                        List<List<object>> dess = new List<List<object>>();


                        foreach (DesignElement DE in DEs)
                        {
                            List<object> de = new List<object>();
                            List<object> guid = new List<object>();
                            List<object> dessection = new List<object>();

                            // Row layout is [Id, Guid, Title, SectionId, Length, LocalZ.X,
                            // LocalZ.Y, LocalZ.Z], with the local z axis split into three numbers.
                            de.Add(DE.Id);
                            de.Add(DE.Guid);
                            de.Add(DE.Title);
                            de.Add(DE.SectionId);
                            de.Add(DE.Length);

                            de.Add(DE.LocalZ.X);
                            de.Add(DE.LocalZ.Y);
                            de.Add(DE.LocalZ.Z);

                            // One sub-list per design element, holding the guid strings of its
                            // associated members.
                            foreach (string guiID in DE.AssociatedMembers)
                                guid.Add(guiID);
                            guids.Add(guid);

                            // One sub-list per design element, holding the Xi value of each of its
                            // design sections.
                            foreach (DesignSections ds in DE.Sections)
                                dessection.Add(ds.Xi);
                            dess.Add(dessection);

                            des.Add(de);
                        }

                        outp.Add("Design Elements", des);
                        outp.Add("Member Guids", guids);
                        outp.Add("Design Sections", dess);
                    }
                }
            }
            return outp;
        }

        /// <summary>
        /// Same row layout as GetStructuralColumns, applied to beam infos: [Id, Guid, Title,
        /// sectionId, StartNode, EndNode, A, gam].
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public List<List<object>> GetStructuralBeams()
        {
            LicenseHandler.InitLicense();
            List<List<object>> outp = new List<List<object>>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {

                        List<BrareRio.Analysis.Data.Info.StructuralBeam> cols = Model.Data.GetBeamInfos();
                        CrossSectionReader cs_reader = new CrossSectionReader(cdbIO.Index);

                        foreach (StructuralBeam col in cols)
                        {
                            var section = cs_reader.ReadSection(col.sectionId);
                            StructuralLine line = (StructuralLine)col;

                            List<object> element_data = new List<object>();
                            element_data.Add(col.Id);
                            element_data.Add(col.Guid);
                            element_data.Add(col.Title);
                            element_data.Add(col.sectionId);
                            element_data.Add(line.StartNode);
                            element_data.Add(line.EndNode);
                            element_data.Add(section.Physics.A);
                            element_data.Add(section.Physics.gam);
                            outp.Add(element_data);
                        }
                        cs_reader.Dispose();
                    }
                }
            }
            return outp;
        }

        /// <summary>
        /// Each row is [Id, Guid, Title, Thickness, Width, Height].
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public List<List<object>> GetStructuralWalls()
        {
            LicenseHandler.InitLicense();
            List<List<object>> outp = new List<List<object>>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {

                        List<BrareRio.Analysis.Data.Info.StructuralWall> walls = Model.Data.GetWallInfos();

                        foreach (StructuralWall wall in walls)
                        {
                            List<object> element_data = new List<object>();
                            element_data.Add(wall.Id);
                            element_data.Add(wall.Guid);
                            element_data.Add(wall.Title);
                            element_data.Add(wall.Thickness);
                            element_data.Add(wall.Width);
                            element_data.Add(wall.Height);

                            outp.Add(element_data);
                        }
                    }
                }
            }
            return outp;
        }

        /// <summary>
        /// Each row is [Id, Guid, Title, Thickness, Width, Height], the same layout as walls.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public List<List<object>> GetStructuralSlabs()
        {
            LicenseHandler.InitLicense();
            List<List<object>> outp = new List<List<object>>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {

                        List<BrareRio.Analysis.Data.Info.StructuralSlab> slabs = Model.Data.GetSlabInfos();

                        foreach (StructuralSlab slab in slabs)
                        {
                            List<object> element_data = new List<object>();
                            element_data.Add(slab.Id);
                            element_data.Add(slab.Guid);
                            element_data.Add(slab.Title);
                            element_data.Add(slab.Thickness);
                            element_data.Add(slab.Width);
                            element_data.Add(slab.Height);

                            outp.Add(element_data);
                        }
                    }
                }
            }
            return outp;
        }



        /// <summary>
        /// Copies the ids into a fresh list, so the caller's list is independent of the reader,
        /// which is disposed on leaving the using block.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public List<int> GetSectionIds()
        {
            LicenseHandler.InitLicense();
            List<int> output = new List<int>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (CrossSectionReader csecReader = new CrossSectionReader(cdbIO.Index))
                    {
                        List<int> buffer = csecReader.GetSectionIds();
                        output.AddRange(buffer);
                    }
                }
            }
            return output;
        }


        /// <summary>
        /// Returns a flat list in a fixed order: sectionId, A, Ay, Az, It, Iy, Iz, Iyz, ys, zs,
        /// ysc, zsc, E, G, gam. If the file cannot be opened, the list is empty.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public List<object> GetSectionProperties(int sectionId)
        {
            LicenseHandler.InitLicense();
            List<object> outp = new List<object>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (CrossSectionReader csecReader = new CrossSectionReader(cdbIO.Index))
                    {
                        CrossSection sec = csecReader.ReadSection(sectionId);
                        outp.Add(sectionId);
                        outp.Add(sec.Physics.A);
                        outp.Add(sec.Physics.Ay);
                        outp.Add(sec.Physics.Az);
                        outp.Add(sec.Physics.It);
                        outp.Add(sec.Physics.Iy);
                        outp.Add(sec.Physics.Iz);
                        outp.Add(sec.Physics.Iyz);
                        outp.Add(sec.Physics.ys);
                        outp.Add(sec.Physics.zs);
                        outp.Add(sec.Physics.ysc);
                        outp.Add(sec.Physics.zsc);
                        outp.Add(sec.Physics.E);
                        outp.Add(sec.Physics.G);
                        outp.Add(sec.Physics.gam);
                    }
                }
            }
            return outp;
        }

        /// <summary>
        /// Maps the section's Y and Z coordinates onto DesignScript X and Y, so section outlines
        /// are drawn in the XY plane. The temporary end points are disposed once the line is built,
        /// and only the line is returned.
        /// </summary>
        static Autodesk.DesignScript.Geometry.Line CreateLine(CrossSectionPolygonPoint ptn0, CrossSectionPolygonPoint ptn1)
        {
            Autodesk.DesignScript.Geometry.Point p0 = Autodesk.DesignScript.Geometry.Point.ByCoordinates(ptn0.Y, ptn0.Z);
            Autodesk.DesignScript.Geometry.Point p1 = Autodesk.DesignScript.Geometry.Point.ByCoordinates(ptn1.Y, ptn1.Z);
            Autodesk.DesignScript.Geometry.Line l = Autodesk.DesignScript.Geometry.Line.ByStartPointEndPoint(p0, p1);
            p0.Dispose();
            p1.Dispose();
            return l;
        }

        /// <summary>
        /// Outer loops become lines under OuterBounds and holes under InnerBounds. Reinforcements
        /// holds a single entry, which is the list of all point reinforcements.
        /// </summary>
        [MultiReturn("OuterBounds", "InnerBounds", "Reinforcements")]
        public Dictionary<string, List<object>> GetSectionGeometry(int sectionId)
        {
            Dictionary<string, List<object>> _out = new Dictionary<string, List<object>>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (CrossSectionReader csecReader = new CrossSectionReader(cdbIO.Index))
                    {
                        List<object> OB = new List<object>();
                        List<object> IB = new List<object>();
                        List<object> Reins = new List<object>();

                        CrossSection csec = csecReader.ReadSection(sectionId);
                        foreach (var boundary in csec.GetBoundaries())
                        {
                            // i trails j by one, so each pass links consecutive points. After the
                            // loop i is Count - 1, the last point.
                            int i = 0;
                            for (int j = 1; j < boundary.Points.Count; j++)
                            {
                                var ptn0 = boundary.Points.ElementAt(i);
                                var ptn1 = boundary.Points.ElementAt(j);

                                // Loops of any other type produce no lines.
                                if (boundary.Type == CrossSectionBoundaryLoop.LoopType.Boundary)
                                    OB.Add(CreateLine(ptn0, ptn1));
                                else if (boundary.Type == CrossSectionBoundaryLoop.LoopType.Hole)
                                    IB.Add(CreateLine(ptn0, ptn1));

                                ++i;
                            }
                            // Einschluss der Geschlossenheit des Polygons
                            var ptnN = boundary.Points.ElementAt(i);
                            // Adds the closing segment from the last point back to the first. For
                            // example, four points give segments 0-1, 1-2 and 2-3 from the loop,
                            // plus 3-0 here, for four lines in total.
                            var ptn00 = boundary.Points.ElementAt(0);
                            if (boundary.Type == CrossSectionBoundaryLoop.LoopType.Boundary)
                                OB.Add(CreateLine(ptnN, ptn00));
                            else if (boundary.Type == CrossSectionBoundaryLoop.LoopType.Hole)
                                IB.Add(CreateLine(ptnN, ptn00));
                        }

                        // Each entry is [LayerId, BarDiameter, Point(Y, Z)], using the same
                        // Y/Z-to-XY mapping as the boundary lines.
                        List<object> pointReinforcements = new List<object>();
                        foreach (var ptn in csec.GetPointReinforcements())
                        {
                            List<object> reinforcement = new List<object>();
                            reinforcement.Add(ptn.LayerId);
                            reinforcement.Add(ptn.BarDiameter);
                            reinforcement.Add(Autodesk.DesignScript.Geometry.Point.ByCoordinates(ptn.Y, ptn.Z));
                            pointReinforcements.Add(reinforcement);
                        }
                        Reins.Add(pointReinforcements);

                        _out.Add("OuterBounds", OB);
                        _out.Add("InnerBounds", IB);
                        _out.Add("Reinforcements", Reins);

                    }
                }
            }
            return _out;
        }

        /// <summary>
        /// for a given structural area guid gets a mesh
        /// </summary>
        /// <param name="guids">input guid</param>
        /// <returns></returns>
        [IsVisibleInDynamoLibrary(false)]
        public List<Autodesk.DesignScript.Geometry.Mesh> GetMesh(List<string> guids)
        {
            // Returns one mesh per requested guid that exists in the file. Unknown guids are
            // skipped, so the output may be shorter than the input and may not line up with it by
            // index.
            List<Autodesk.DesignScript.Geometry.Mesh> meshes = new List<Autodesk.DesignScript.Geometry.Mesh>();
            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {
                        // Areas are grouped by Guid because several area records can share one
                        // guid. All of a guid's records are merged into one mesh.
                        Dictionary<string, IGrouping<string, StructuralArea>> dictGuidArea = Model.Data.GetStructuralAreaInfos().GroupBy(area => area.Guid).ToDictionary(d => d.Key);
                        foreach (string guid in guids)
                        {
                            IGrouping<string, StructuralArea> group;
                            if (dictGuidArea.TryGetValue(guid, out group))
                            {
                                List<StructuralArea> areas = group.ToList<StructuralArea>();

                                List<Autodesk.DesignScript.Geometry.Point> points = new List<Autodesk.DesignScript.Geometry.Point>();
                                List<IndexGroup> vertices = new List<IndexGroup>();
                                foreach (StructuralArea area in areas)
                                {
                                    foreach (int[] idc in area.Indices)
                                    {
                                        // Each face is treated as a quad whose four indices point
                                        // into that area's Points. The four points are appended as
                                        // new vertices, so faces share no vertices.
                                        for (int i = 0; i < 4; i++)
                                        {
                                            Analysis.Data.Point p = area.Points[idc[i]];
                                            points.Add(Autodesk.DesignScript.Geometry.Point.ByCoordinates(p.X, p.Y, p.Z));
                                        }
                                        // The face refers to the four points just appended. For
                                        // example, after two faces there are eight points, and the
                                        // second face is (4, 5, 6, 7).
                                        vertices.Add(IndexGroup.ByIndices(Convert.ToUInt32(points.Count - 4), Convert.ToUInt32(points.Count - 3), Convert.ToUInt32(points.Count - 2), Convert.ToUInt32(points.Count - 1)));
                                    }
                                }
                                meshes.Add(Autodesk.DesignScript.Geometry.Mesh.ByPointsFaceIndices(points, vertices));
                            }
                        }
                    }
                }
            }
            return meshes;
        }

        /// <summary>
        /// Unlike GetMesh, points are added once per area and shared between faces. An unknown guid
        /// still yields both keys, each with an empty list.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        [MultiReturn("Points", "Indices")]
        public Dictionary<String, List<object>> GetMeshPointsIndices(string guid)
        {
            Dictionary<String, List<object>> outp = new Dictionary<string, List<object>>();
            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {
                        Dictionary<string, IGrouping<string, StructuralArea>> dictGuidByArea = Model.Data.GetStructuralAreaInfos().GroupBy(area => area.Guid).ToDictionary(d => d.Key);
                        List<Object> pts = new List<Object>();
                        List<Object> indcs = new List<Object>();
                        IGrouping<string, StructuralArea> group;
                        if (dictGuidByArea.TryGetValue(guid, out group))
                        {
                            Dictionary<double, Analysis.Data.Point> pnts = new Dictionary<double, Analysis.Data.Point>();
                            List<StructuralArea> areas = group.ToList<StructuralArea>();


                            foreach (StructuralArea area in areas)
                            {
                                // Captured before this area's points are appended. For example, if
                                // the first area added 6 points, index 0 of the second area
                                // becomes 6.
                                uint offset = Convert.ToUInt32(pts.Count);

                                foreach (int[] idc in area.Indices)
                                {
                                    // Stored indices refer to positions in that area's own Points
                                    // list. They are offset by the number of points already added
                                    // from earlier areas that share the guid.
                                    indcs.Add(IndexGroup.ByIndices(offset + Convert.ToUInt32(idc[0]), offset + Convert.ToUInt32(idc[1]), offset + Convert.ToUInt32(idc[2]), offset + Convert.ToUInt32(idc[3])));
                                }

                                // Appended after the index groups so that the offset above is the
                                // starting position of these points.
                                foreach (Analysis.Data.Point p in area.Points)
                                {
                                    pts.Add(Autodesk.DesignScript.Geometry.Point.ByCoordinates(p.X, p.Y, p.Z));
                                }
                            }
                        }
                        outp.Add("Points", pts);
                        outp.Add("Indices", indcs);
                    }
                }
            }
            return outp;
        }

        /// <summary>
        /// The three outputs are parallel by tendon for geometry and definition points. TendonData
        /// is listed separately, with one row per tendon data record.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        [MultiReturn("TendonGeometry", "GeometryDefinitionPoints", "TendonData")]
        public Dictionary<String, List<List<object>>> GetTendons()
        {
            LicenseHandler.InitLicense();
            Dictionary<String, List<List<object>>> outp = new Dictionary<string, List<List<object>>>();
            try
            {
                using (FileCdb cdbIO = new FileCdb())
                {
                    if (cdbIO.open(this.path) == CdbError.Success)
                    {
                        // Project settings are read from the current Revit document to choose the
                        // coordinate system used when converting database positions into model
                        // coordinates.
                        Document doc = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
                        FeaxProjectCommonSettings featureSettings = new FeaxProjectCommonSettings();

                        featureSettings.ReadFromDocument(doc);

                        BrarerioSystem systemConverter = new BrarerioSystem(cdbIO);
                        ISystemConverter _sysCon = systemConverter.CreateSystemConverter(doc, featureSettings.CoordinateSystemType);
                        // Falls back to the identity transform when the converter provides no
                        // transform from the database.
                        Transform t = ((_sysCon as SystemConverter).TransformFromCdb) ?? Transform.Identity;


                        List<List<object>> tendonGeom = new List<List<object>>();
                        List<List<object>> tendonDefPoints = new List<List<object>>();

                        using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                        {
                            List<PrestressingSystem> prestressSys = Model.Data.GetPrestressingSystems();
                            List<TendonGeometry> tGeometries = Model.Data.GetTendonsGeometry();
                            List<TendonData> tData = Model.Data.GetTendonsData();

                            foreach (TendonGeometry tendonGeometry in tGeometries)
                            {
                                List<object> tLine = new List<object>();
                                // Row layout is [Id, Name, PrestressingSystemId, TendonType as
                                // text].
                                tLine.Add(tendonGeometry.Id);
                                tLine.Add(tendonGeometry.Name);
                                tLine.Add(tendonGeometry.PrestressingSystemId);
                                tLine.Add(tendonGeometry.TendonType.ToString());
                                tendonGeom.Add(tLine);

                                List<object> defPoints = new List<object>();
                                foreach (TendonDefinitionPoints defPoint in tendonGeometry.DefinitionPoints)
                                {
                                    List<object> defPointLine = new List<object>();
                                    // Each definition point row is [S, U, V, DUS, DVS, DL, DR, x,
                                    // y, z, station type as text], with x, y, z already
                                    // transformed.
                                    defPointLine.Add(defPoint.S);
                                    defPointLine.Add(defPoint.U);
                                    defPointLine.Add(defPoint.V);
                                    defPointLine.Add(defPoint.DUS);
                                    defPointLine.Add(defPoint.DVS);
                                    defPointLine.Add(defPoint.DL);
                                    defPointLine.Add(defPoint.DR);

                                    // find the transposed 3D point
                                    XYZ _pos = new XYZ(defPoint.Position.X, defPoint.Position.Y, defPoint.Position.Z);
                                    XYZ _bX = t.get_Basis(0);
                                    XYZ _bY = t.get_Basis(1);
                                    XYZ _bZ = t.get_Basis(2);
                                    XYZ _or = t.Origin;
                                    // Applies the transform by hand as x*BasisX + y*BasisY +
                                    // z*BasisZ + Origin. For example, with identity bases and
                                    // origin (1, 0, 0), position (2, 3, 4) maps to (3, 3, 4).
                                    double xT = _pos.X * _bX.X + _pos.Y * _bY.X + _pos.Z * _bZ.X + _or.X;
                                    double yT = _pos.X * _bX.Y + _pos.Y * _bY.Y + _pos.Z * _bZ.Y + _or.Y;
                                    double zT = _pos.X * _bX.Z + _pos.Y * _bY.Z + _pos.Z * _bZ.Z + _or.Z;



                                    defPointLine.Add(xT);
                                    defPointLine.Add(yT);
                                    defPointLine.Add(zT);

                                    defPointLine.Add(defPoint.TendonStationType.ToString());

                                    defPoints.Add(defPointLine);
                                }
                                tendonDefPoints.Add(defPoints);
                            }

                            outp.Add("TendonGeometry", tendonGeom);
                            outp.Add("GeometryDefinitionPoints", tendonDefPoints);

                            List<List<object>> tendonData = new List<List<object>>();
                            foreach (TendonData tendonDatum in tData)
                            {
                                List<object> tLine = new List<object>();
                                tLine.Add(tendonDatum.Id);
                                tLine.Add(tendonDatum.Name);
                                tLine.Add(tendonDatum.GeometryId);
                                // Two constant 0.0 entries fill positions three and four of each
                                // row, ahead of the elongations at start and end.
                                tLine.Add(0.0);
                                tLine.Add(0.0);
                                tLine.Add(tendonDatum.ElongationAtStart);
                                tLine.Add(tendonDatum.ElongationAtEnd);
                                tendonData.Add(tLine);
                            }
                            outp.Add("TendonData", tendonData);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any failure, including while reading the Revit settings, is logged and rethrown
                // as "Failure: " followed by the full exception text.
                Application.Instance.logMessage(string.Format("Dynamo: GetTendons(): {0}", e.Message));
                throw new Exception(string.Format("Failure: {0}", e.ToString()));
            }

            return outp;
        }

        /// <summary>
        /// Builds three parallel lists, with one entry per prestressing system. Once the file
        /// opens, all three keys are present, even if there are no systems.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        [MultiReturn("GeneralInformation", "TendonProperties", "DuctGeometryProperties")]
        public Dictionary<String, List<List<object>>> GetPrestressingSystems()
        {
            Dictionary<String, List<List<object>>> outp = new Dictionary<string, List<List<object>>>();

            using (FileCdb cdbIO = new FileCdb())
            {
                if (cdbIO.open(this.path) == CdbError.Success)
                {
                    List<List<object>> prestressSys = new List<List<object>>();
                    List<List<object>> tendProps = new List<List<object>>();
                    List<List<object>> ductProps = new List<List<object>>();

                    using (BrareRio.Analysis.Data.AnalysisModel Model = new BrareRio.Analysis.Data.AnalysisModel(cdbIO.Index))
                    {
                        List<PrestressingSystem> prestSysts = Model.Data.GetPrestressingSystems();
                        foreach (PrestressingSystem prestressSystem in prestSysts)
                        {
                            // general information
                            List<object> prestressSysLine = new List<object>();
                            // General row layout is [Id, Name, MaterialId].
                            prestressSysLine.Add(prestressSystem.Id);
                            prestressSysLine.Add(prestressSystem.Name);
                            prestressSysLine.Add(prestressSystem.MaterialId);
                            prestressSys.Add(prestressSysLine);

                            // tendon information
                            List<object> tProp = new List<object>();
                            // Tendon row layout is [Area, Wires, NominalForce, UnintendedAngle].
                            tProp.Add(prestressSystem.Tendon.Area);
                            tProp.Add(prestressSystem.Tendon.Wires);
                            tProp.Add(prestressSystem.Tendon.NominalForce);
                            tProp.Add(prestressSystem.Tendon.UnintendedAngle);
                            tendProps.Add(tProp);

                            // duct information
                            List<object> dProp = new List<object>();
                            // Duct row layout is [DistanceToAxis, DistanceToEdge,
                            // InnerDiameterDuct, OuterDiameterDuct, FrictionCoeffStressing,
                            // FrictionCoeffRelease, MinRadiusCurvature, AnchorSlip].
                            dProp.Add(prestressSystem.Duct.DistanceToAxis);
                            dProp.Add(prestressSystem.Duct.DistanceToEdge);
                            dProp.Add(prestressSystem.Duct.InnerDiameterDuct);
                            dProp.Add(prestressSystem.Duct.OuterDiameterDuct);
                            dProp.Add(prestressSystem.Duct.FrictionCoeffStressing);
                            dProp.Add(prestressSystem.Duct.FrictionCoeffRelease);
                            dProp.Add(prestressSystem.Duct.MinRadiusCurvature);
                            dProp.Add(prestressSystem.Duct.AnchorSlip);
                            ductProps.Add(dProp);
                        }

                    }
                    outp.Add("GeneralInformation", prestressSys);
                    outp.Add("TendonProperties", tendProps);
                    outp.Add("DuctGeometryProperties", ductProps);
                }
            }

            return outp;
        }

        #region IDisposable Support
        /// <summary>
        /// Set on the first Dispose call. The Model holds only a path string, so there is nothing
        /// else to release.
        /// </summary>
        private bool disposedValue = false; // Filet überflüssige Aufrufe.

        [IsVisibleInDynamoLibrary(false)]
        protected virtual void Dispose(bool disposing)
        {
            // Later calls are no-ops. Because each query opens and closes its own FileCdb,
            // disposing a Model does not stop later queries on it from working.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das verworfene Muster implementieren zu können.
        [IsVisibleInDynamoLibrary(false)]
        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in Dispose(bool disposing) weiter oben ein.
            Dispose(true);
        }
        #endregion
        #endregion
    }
}
