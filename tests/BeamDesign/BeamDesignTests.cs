/*
 * Tests the beam design module around BeamDesignCmd, without its dialog. BeamProject builds a
 * saved project with one beam on two columns. It writes the building graph, the main system with
 * load case 1 and the beam's forces, and the beam and column cross sections of the work database.
 * The first test runs the command's steps in order: select the beams; find segments, supports and
 * design locations; build a BeamDesignItem; register and assign it; start the calculation; then
 * check the .dat it wrote. The other tests round-trip stored designs through the document,
 * replicate one, and look designs up from beams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Analysis.Beam;
using BrareRio.Analysis.UI;
using BrareRio.DB;
using BrareRio.Tests.Analysis;
using BrareRio.Tests.Export;
using BrareRio.WPF;
using elbenor.fea;
using Xunit;
using AT = BrareRio.Analysis.CombinationRule.ActionTypeEnum;

namespace BrareRio.Tests.BeamDesign
{
    /// <summary>
    /// The beam design module of part 009: job 30 (BeamDesignCmd: its steps before and after its
    /// WPF dialog, which does not run here) and the input records its .dat is written from.
    /// </summary>
    [Collection("ProgramStandIns")]
    public class BeamDesignTests
    {
        /// <summary>
        /// Metres per foot. The building graph records hold lengths in feet, so 6 / Ft is the 6 m
        /// span as about 19.685.
        /// </summary>
        private const double Ft = 0.3048;

        /// <summary>
        /// Writes the doubles as one new record under the given keys. The array is pinned with
        /// fixed so its address stays valid during the pointer write. The size is eight bytes per
        /// value, so three values give 24 bytes.
        /// </summary>
        private static unsafe void Write(ICdb cdb, int kwh, int kwl, params double[] values)
        {
            fixed (double* p = values)
                Assert.Equal(CdbError.NONE, cdb.write(kwh, kwl, p, (ulong)(values.Length * sizeof(double)), CdbReadWriteMode.kNew));
        }

        /// <summary>
        /// A saved project with a 6 m beam at 3 m along x, on two 0.3 m columns at grids A (x 0)
        /// and B (x 6). The building graph (the beam as structural line 5 with cross section 1,
        /// resting on the columns at its ends) beside its main system; the main system with its
        /// system record and load case 1 (G) with the beam's forces; the work database the 0.3 x 0.6 m beam and 0.3 x
        /// 0.3 m column sections.
        /// </summary>
        private static Document BeamProject(out UIApplication uiApp, out FamilyInstance beam)
        {
            Document doc = ExportModel.NewProject(out uiApp);
            var view = new View3D();
            doc.AddElement(view);
            doc.ActiveView = view;
            // Levels at 3 m and 6 m. The beam lies at 3 m, which is why GetNearestLevel later
            // returns Level 1.
            Level.Create(doc, ExportModel.m(3)).Name = "Level 1";
            Level.Create(doc, ExportModel.m(6)).Name = "Level 2";
            // Grids A and B run along y through x 0 and x 6, the beam's ends. They give the
            // supports their location marks A and B, and the .dat line LPOS X 0.000 "A".
            foreach (var (name, x) in new[] { ("A", 0.0), ("B", 6.0) })
            {
                var grid = new Grid { Curve = Line.CreateBound(ExportModel.P(x, -5, 0), ExportModel.P(x, 5, 0)) };
                doc.AddElement(grid);
                grid.Name = name;
            }
            beam = new FamilyInstance { StructuralType = StructuralType.Beam, Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralFraming) };
            doc.AddElement(beam);
            // The beam's analytical stick runs from (0, 0, 3) to (6, 0, 3) m. Designs are assigned
            // to this analytical model, not to the beam itself.
            var stick = new AnalyticalModelStick(beam.Id) { Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_BeamAnalytical) };
            stick.Curves.Add(Line.CreateBound(ExportModel.P(0, 0, 3), ExportModel.P(6, 0, 3)));
            doc.AddElement(stick);
            // Two 0.3 m columns from 0 to 3 m at x 0 and x 6, under the beam's ends. Their width
            // becomes the support width.
            FamilyInstance columnA = ExportModel.AddColumn(doc, null, 0.3, (0, 0), 0, 3);
            FamilyInstance columnB = ExportModel.AddColumn(doc, null, 0.3, (6, 0), 0, 3);

            // The graph and the system go into the same main system database, opened once for the
            // graph records and again for the system, load case and force records.
            string sys = BrareRio.Application.Instance.MainSystemPathName(doc);
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(sys));
                // nodes: the beam (girder 2, line 5, section 1, 6 m along x at 3 m), the columns (1, lines 7 and 8, section 2)
                Write(cdb, BuildingGraph.NodeKwh, 1, beam.Id.IntegerValue, 2, 1, 5, 1, 0, 6 / Ft, 0, 0, 0, 3 / Ft, 1, 0, 0, 0, 1, 0, 0, 0, 1);
                Write(cdb, BuildingGraph.NodeKwh, 2, columnA.Id.IntegerValue, 1, 1, 7, 2, 0, 3 / Ft, 0, 0, 0, 0, 0, 0, 1, 1, 0, 0, 0, 1, 0);
                Write(cdb, BuildingGraph.NodeKwh, 3, columnB.Id.IntegerValue, 1, 1, 8, 2, 0, 3 / Ft, 0, 6 / Ft, 0, 0, 0, 0, 1, 1, 0, 0, 0, 1, 0);
                // the beam (node 1) rests on both columns, at its ends
                Write(cdb, BuildingGraph.RelationKwh, 1, 1, 2);
                Write(cdb, BuildingGraph.RelationKwh, 2, 1, 3);
                // Connectors 11 and 12 lie at the beam's start (x 0) and end (x 6 m), both at a
                // height of 3 m, given in feet.
                Write(cdb, BuildingGraph.ConnectorKwh, 11, 1, 1, 5, 1, 0, 0, 0, 3 / Ft);
                Write(cdb, BuildingGraph.ConnectorKwh, 12, 2, 1, 5, 2, 0, 6 / Ft, 0, 3 / Ft);
            }
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(sys));
                // The system record, with gravity along z and the title Frame.
                new BrarerioCdbInitializer(cdb).UpdateSystem(GravityDirectionEnum.AxisZ, "Frame", 1000);
                CdbRecords.WriteRows(cdb.Index, FeaKeys.LoadCase, 1, new[] { new LoadCaseRecord { id = 1, Title = "Dead load", Action = "G" } });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.MemberForces, 1, new[] { new MemberForceRecord { kind = 2, structural_id = 5, xi = 0.5, my = 45, Guid = beam.UniqueId } });
            }
            ICdb work = BrarerioDB.Instance(doc).Work;
            // Section 1 is 0.3 by 0.6 m (y ±0.15, z ±0.3) for the beam, and section 2 is 0.3 by
            // 0.3 m for the columns. The shear design locations depend on the beam's 0.6 m depth.
            CdbRecords.WriteRows(work.getIndex(), FeaKeys.CrossSection, 1, new[] { new CrossSectionRecord { id = 1, ymin = -0.15, ymax = 0.15, zmin = -0.3, zmax = 0.3 } });
            CdbRecords.WriteRows(work.getIndex(), FeaKeys.CrossSection, 2, new[] { new CrossSectionRecord { id = 2, ymin = -0.15, ymax = 0.15, zmin = -0.15, zmax = 0.15 } });
            return doc;
        }

        [Fact]
        public void TheBeamDesignFindsTheSupportsAndWritesItsInputForTheSolver()
        {
            CommandsAcTests.UseStandIns();
            Document doc = BeamProject(out UIApplication uiApp, out FamilyInstance beam);
            // Binds the design manager to this document by its hash code before any design is
            // added or looked up.
            AnalysisDesignManager.Instance.CurrentDocumentHashCode = doc.GetHashCode();
            uiApp.ActiveUIDocument.Selection.SetElementIds(new[] { beam.Id });

            // BeamDesignCmd's steps before its dialog: the picked beam, its segments, supports and design locations
            var nodes = AnalysisDesignWorkflow.SelectBeamsForDesign(uiApp, BuildingManager.GetInitializedInstance(doc));
            // The selected beam comes back as the only node. It has no design yet, so
            // GetDesignName gives an empty string.
            Assert.Equal(new[] { beam.Id.IntegerValue }, nodes.Select(n => n.Member.IntegerValue));
            Assert.Equal(string.Empty, AnalysisDesignWorkflow.GetDesignName(doc, nodes.ConvertAll(n => n.Member)));
            var data = new BeamDesignDlgData();
            var found = new SortedObservableCollection<BeamDesignLocation>();
            // One reader over the work database's index serves every section lookup below and is
            // disposed at the end of the block.
            using (var cs_reader = new BrareRio.Analysis.Data.CrossSectionReader(BrarerioDB.Instance(doc).Work.getIndex()))
            {
                data.Segments.AddRange(BeamDesignBusiness.GetBeamSegments(doc, cs_reader, nodes));
                BeamDesignBusiness.GetSupportsAndDesignLocations(doc, cs_reader, null, nodes, data.Supports, found);
                // Each found location is copied with the cross section ids found at it, keeping
                // its name, remark and section type. The shear locations are then derived from
                // these locations and the supports.
                foreach (var l in found)
                    data.DesignLocations.Add(new BeamDesignLocation(l.Location, data.GetCrossSectionIdsAtLocation(l.Location), l.Name, l.Remark) { SectionType = l.SectionType });
                data.DesignLocations.AddRange(BeamDesignBusiness.GetShearDesignLocations(cs_reader, data.DesignLocations, data.Supports));
            }
            Assert.Equal("Level 1", BeamDesignBusiness.GetNearestLevel(doc, nodes).Name);
            Assert.Equal(new[] { "A", "B" }, data.Supports.Select(s => s.LocationMark));
            // Support widths are the 0.3 m columns. Half of that (0.15) plus 0.9 times the 0.6 m
            // depth (0.54) puts the shear sections at 0.69 and 6 - 0.69 = 5.31.
            Assert.Equal(new[] { 0.3, 0.3 }, data.Supports.Select(s => Math.Round(s.SupportWidth, 3)));
            // supports at 0 and 6, the span's middle, and shear sections 0.15 + 0.9 * 0.6 m from each support
            Assert.Equal(new[] { 0.0, 0.69, 3.0, 5.31, 6.0 }, data.DesignLocations.Select(l => Math.Round(l.Location, 3)));

            // the steps after the dialog: the user's combinations 1.35G(1) (ULS) and 1.0G(1)
            // (quasi-permanent), the design created and assigned, its calculation
            data.Name = "Beam 1";
            // Both combinations are marked Selected, so GetSelected passes both to the design, and
            // the .dat receives COMB 1 and COMB 2 with their formulas as titles.
            data.Combinations.Add(new DesignCombination(new CombinationRule { Id = 1, ActionType = AT.ULS, Designation = "1.35G(1)" }) { Selected = true });
            data.Combinations.Add(new DesignCombination(new CombinationRule { Id = 2, ActionType = AT.Qperm, Designation = "1.0G(1)" }) { Selected = true });
            // The fixed strut angle of 40 reappears as DESI TETA 40.00 TYPE WEB.
            data.Ctrl.VariableStrutAngle = false;
            data.Ctrl.StrutAngle = 40;
            data.Defl.AnalysisRequest = 2;
            // Each dialog location becomes a DesignLocation, with its remark as the axes name and
            // a main bending type from GetBendingTypeFromDlgData. The .dat shows these types as
            // SUPP at 0 and 6, SHEA at 0.69 and 5.31, and SECT at 3.
            var design = new BeamDesignItem(data.Name,
                data.DesignLocations.Select(l => new DesignLocation { Location = l.Location, Name = l.Name, AxesName = l.Remark,
                                                                      MainBendingType = BeamDesignBusiness.GetBendingTypeFromDlgData(l, data.Supports) }).ToList(),
                DesignCombination.GetSelected(data.Combinations))
            {
                // GetNextDesignElementSLN(null) supplies the design element number, which the .dat
                // shows as DSLN NO 1.
                DesignElementSLN = BeamDesignBusiness.GetNextDesignElementSLN(null),
                LevelElevation = 3,
                SourceDatabase = DesignDataSourcePath.CreateFromView(doc, uiApp.ActiveUIDocument.ActiveGraphicalView).TaggedRelativePath,
                CtrlData = new CTRL(data.Ctrl),
                DesiDataWeb = new DESI(data.Ctrl),
                UtilizedEchoSet = BeamDesignEchoSet.GetDefaultPresetNames_().First(),
            };
            // Deflection and crack data are copied from the dialog data after construction. Their
            // other fields keep their defaults, giving the DEFL PHI 2.50 and CRCK WK 0.30 lines.
            design.DeflectionAnalysisRequest = data.Defl.AnalysisRequest;
            design.DeflData.Set(data.Defl);
            design.CrckData.Set(data.Crck);
            design.CalculationOutputPath = AnalysisDesignUtil.DesignSubdirectoryPath(doc, DesignCategory.Beam);
            // The design is registered under its name, then assigned by that name to the beam's
            // analytical model.
            Assert.True(AnalysisDesignManager.Instance.Add(design));
            Assert.True(AnalysisDesignWorkflow.AssignDesignToElements<BeamDesignItem>(doc, design.Name, new List<ElementId> { beam.GetAnalyticalModelId() }));
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(BrareRio.Application.Instance.MainSystemPathName(doc)));
                // sps.exe is found; under Mono a WPF box or window on the way (the .dat's path check,
                // the task monitor) may not load, which ends the run there
                var system = new BrarerioSystem(cdb);
                // A SystemException from a window that fails to load ends the run early. It is
                // swallowed so that the checks below on the written .dat still run.
                try { BeamDesignCalculation.StartBeamCalculation(doc, system, design.CalculationOutputPath, nodes, design); }
                catch (SystemException) { }
            }
            // A task exists only if the run got that far, so its options are checked only then.
            // The task is found by the design's handle.
            AnalysisTask task = AnalysisTaskManager.Instance.Tasks.ToList().SingleOrDefault(t => t.Client == design.Handle.ToString());
            if (task != null)
                Assert.Contains("beam_Beam 1.dat", task.Options);

            // The input file lies in the design subdirectory and is named after ProjectFile. Every
            // expected line below follows from the project and design built above.
            string[] lines = File.ReadAllLines(Path.Combine(design.CalculationOutputPath, design.ProjectFile + ".dat"));
            // the design element with the beam's geometry, its sections and load case: a support
            // section is written at once, the others in runs of one type
            Assert.Contains(lines, l => l.StartsWith("DSLN NO 1  HDIV 0.150 TITL 'Beam 1'"));
            Assert.Contains("DGEO OPT GUID id '" + doc.GetElement(beam.GetAnalyticalModelId()).UniqueId + "'", lines);
            // The order is not by position: 6.000 SUPP comes before 5.310 SHEA.
            Assert.Equal(new[] { "DSLC REF STRT S 0.000 TYPM SUPP", "DSLC REF STRT S 0.690 TYPM SHEA", "DSLC REF STRT S 3.000 TYPM SECT",
                                 "DSLC REF STRT S 6.000 TYPM SUPP", "DSLC REF STRT S 5.310 TYPM SHEA" }, lines.Where(l => l.StartsWith("DSLC")));
            Assert.Contains("LC 1", lines);
            // the beam program's input: echo, controls, strut angle, combinations, deflection and crack width
            Assert.Contains("+PROG BEAM", lines);
            Assert.Contains("ECHO DEFL YES", lines);
            Assert.Contains("CTRL SMOO YES", lines);
            Assert.Contains("CTRL DEFL (P)", lines);
            Assert.Contains("DESI TETA 40.00 TYPE WEB", lines);
            // KOTE +3.000 is the LevelElevation 3 set on the design.
            Assert.Contains("POS TITL \"Beam 1\" KOTE +3.000", lines);
            Assert.Contains("LPOS X 0.000 \"A\"", lines);
            Assert.Contains("COMB 1 " + CombinationRule.ActionTypeToString(AT.ULS) + " TITL \"1.35G(1)\"", lines);
            Assert.Contains("COMB 2 " + CombinationRule.ActionTypeToString(AT.Qperm) + " TITL \"1.0G(1)\"", lines);
            Assert.Contains("DEFL PHI 2.50 EPCS 0.400 BETA 0.50", lines);
            Assert.Contains("CRCK WK 0.30 FCTE 0.00", lines);
        }

        [Fact]
        public void StoredBeamDesignsComeBackWithTheirSettings()
        {
            Document doc = BeamProject(out _, out FamilyInstance beam);
            AnalysisDesignManager.Instance.CurrentDocumentHashCode = doc.GetHashCode();
            // Assigning to the new name B1 creates that design in the manager, which the next line
            // takes as the only beam design.
            Assert.True(AnalysisDesignWorkflow.AssignDesignToElements<BeamDesignItem>(doc, "B1", new List<ElementId> { beam.GetAnalyticalModelId() }));
            BeamDesignItem design = AnalysisDesignManager.Instance.GetTypedDesignItems<BeamDesignItem>().Single();
            design.DesignLocations = new List<DesignLocation> { new DesignLocation { Location = 3, MainBendingType = DesignBendingType.SECT } };
            // A stored combination holds its id, action type and formula, separated by tabs.
            design.LoadcaseCombinations = new List<string> { "1\tULS\t1.35G(1)" };
            design.CtrlData.defl = CTRL.DEFL.F;
            design.CtrlData.nett = CTRL.NETT.YES;
            design.DesiDataWeb.teta_var = false;
            design.DesiDataWeb.teta = 35;
            design.DeflData.phi = 1.8;
            design.CrckData.wk = 0.0002;

            // Store, clear and restore make a round trip through the document. Every field set
            // above is checked afterwards, as is smoo, which was not set here and comes back as
            // YES.
            AnalysisDesignWorkflow.StoreAnalysisDesignManagerData(doc);
            AnalysisDesignManager.Instance.Clear();
            AnalysisDesignWorkflow.RestoreAnalysisDesignManagerData(doc);

            BeamDesignItem restored = AnalysisDesignManager.Instance.GetTypedDesignItems<BeamDesignItem>().Single();
            // The follower is matched by the analytical model's UniqueId, so the assignment
            // survives the round trip.
            Assert.Equal(doc.GetElement(beam.GetAnalyticalModelId()).UniqueId, restored.Followers.Single().UniqueId);
            Assert.Equal(CTRL.DEFL.F, restored.CtrlData.defl);
            Assert.Equal(CTRL.NETT.YES, restored.CtrlData.nett);
            Assert.Equal(CTRL.SMOO.YES, restored.CtrlData.smoo);
            Assert.False(restored.DesiDataWeb.teta_var);
            Assert.Equal(35, restored.DesiDataWeb.teta);
            Assert.Equal(1.8, restored.DeflData.phi);
            Assert.Equal(0.0002, restored.CrckData.wk);
            Assert.Equal(3, restored.DesignLocations.Single().Location);
        }

        [Fact]
        public void AReplicatedBeamDesignKeepsTheCrackWidthDataOfItsTemplate()
        {
            // The template gets non-default crack width values, so their presence on the replica
            // shows they were copied.
            var template = new BeamDesignItem("B1", new List<DesignLocation>(), new List<string>());
            template.CrckData.wk = 0.0002;
            template.CrckData.fcte = 2.9;

            var replica = (BeamDesignItem)template.Replicate("B2");

            Assert.Equal(0.0002, replica.CrckData.wk);
            Assert.Equal(2.9, replica.CrckData.fcte);
        }

        [Fact]
        public void ASecondRunOnBeamsOfOneDesignFindsThatDesign()
        {
            Document doc = BeamProject(out _, out FamilyInstance beam);
            AnalysisDesignManager.Instance.CurrentDocumentHashCode = doc.GetHashCode();
            // A second beam with its own analytical stick and no design.
            var second = new FamilyInstance { StructuralType = StructuralType.Beam, Category = beam.Category };
            doc.AddElement(second);
            doc.AddElement(new AnalyticalModelStick(second.Id));
            var beams = new List<ElementId> { beam.Id, second.Id };

            // BeamDesignCmd assigns a design to the beams' analytical models and looks it up with the
            // beams' own ids: beams of two designs give null, beams of one design that design
            Assert.True(AnalysisDesignWorkflow.AssignDesignToElements<BeamDesignItem>(doc, "B1", new List<ElementId> { beam.GetAnalyticalModelId() }));
            Assert.True(AnalysisDesignWorkflow.AssignDesignToElements<BeamDesignItem>(doc, "B2", new List<ElementId> { second.GetAnalyticalModelId() }));
            // The two beams carry the different designs B1 and B2, so no single name is found and
            // GetDesignName gives null.
            Assert.Null(AnalysisDesignWorkflow.GetDesignName(doc, beams));
            // B1 is assigned to both beams' analytical models, found from the beams' own ids.
            // Afterwards only one beam design is left in the manager, and the name found for the
            // beams is that design's.
            Assert.True(AnalysisDesignWorkflow.AssignDesignToElements<BeamDesignItem>(doc, "B1", beams.ConvertAll(id => doc.GetElement(id).GetAnalyticalModelId())));
            string name = AnalysisDesignWorkflow.GetDesignName(doc, beams);
            Assert.Same(AnalysisDesignManager.Instance.GetTypedDesignItems<BeamDesignItem>().Single(),
                        AnalysisDesignManager.Instance.GetTypedDesignItems<BeamDesignItem>().FirstOrDefault(i => string.Compare(i.Name, name) == 0));
        }
    }
}
