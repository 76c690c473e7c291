/*
 * Tests the slab design flow on a Revit document model built in memory, together with the
 * design-name and storage rules it depends on. Project and SlabProject build a saved project with
 * its analysis database initialised. They add floors with closed analytical outlines on named
 * levels and write structural area, load case and support force records into the main system's
 * database. The first test feeds dialog data into a SlabDesignItem, registers it with the
 * AnalysisDesignManager singleton, assigns it to both analytical models and starts its
 * calculation. It then checks the written input file, the reinforcement record and the queued
 * task. The other tests set the singleton's CurrentDocumentHashCode to the document before
 * assigning, storing or replicating designs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.DB;
using BrareRio.Tests.Analysis;
using elbenor.fea;
using Xunit;

namespace BrareRio.Tests.SlabDesign
{
    /// <summary>
    /// The slab design module of part 009: job 32 (SlabDesignCmd, from the step after its WPF
    /// dialog) and the design assignment rules it rests on; job 34 (CustomDesignViewCmd builds its
    /// WPF dialog in its only method) through the dialog's step (job 33: tests/Export).
    /// </summary>
    [Collection("ProgramStandIns")]
    public class SlabDesignTests
    {
        /// <summary>
        /// Converts metres to Revit's internal feet by dividing by 0.3048 m per foot, e.g. m(3) = 3
        /// / 0.3048 ≈ 9.8425 ft.
        /// </summary>
        private static double m(double v) => v / 0.3048;

        /// <summary>
        /// Lets the outlines below be written in metres while XYZ receives feet.
        /// </summary>
        private static XYZ P(double x, double y, double z) => new XYZ(m(x), m(y), m(z));

        /// <summary>A saved project whose analysis work database holds the system record, with a 3D view as active view.</summary>
        private static Document Project(out UIApplication uiApp)
        {
            // NewProject returns the UI application and hands out the document it belongs to.
            uiApp = SubsystemTests.NewProject(out Document doc);
            // Points the active UI document back at its application, so code that reaches the
            // application through the UI document finds this one.
            uiApp.ActiveUIDocument.Application = uiApp;
            // Writes the system record into the work database with the German design code, gravity
            // along Z, the system name "Frame" and the value 1000; SlabProject repeats these
            // settings for the main system file.
            new BrarerioCdbInitializer(BrarerioDB.Instance(doc).Work).Initialize(DesignCodeProvider.Create(DesignCodeCountry.Germany), GravityDirectionEnum.AxisZ, "Frame", 1000);
            var view = new View3D();
            doc.AddElement(view);
            // The slab test reads its data source from the active graphical view, so a 3D view has
            // to be active.
            doc.ActiveView = view;
            return doc;
        }

        /// <summary>The element with an analytical surface of the outline.</summary>
        private static T WithSurface<T>(Document doc, T element, params XYZ[] outline) where T : Element
        {
            doc.AddElement(element);
            // The surface refers to its element by id and carries the floor-analytical category,
            // which ties it to the element as its analytical model.
            var surface = new AnalyticalModelSurface(element.Id) { Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_FloorAnalytical) };
            doc.AddElement(surface);
            // Each point is joined to the next, and (i + 1) % n wraps the last point back to the
            // first, so the outline closes; four corners give four edges, the fourth running from
            // outline[3] to outline[0].
            for (int i = 0; i < outline.Length; i++)
                surface.GeometryObjects.Add(Line.CreateBound(outline[i], outline[(i + 1) % outline.Length]));
            return element;
        }

        /// <summary>
        /// Builds a horizontal rectangle from (x0, 0) to (x1, y1) at height z, all in metres;
        /// Slab(doc, 0, 6, 4, 3) gives the 6 m x 4 m slab at 3 m.
        /// </summary>
        private static Floor Slab(Document doc, double x0, double x1, double y1, double z) =>
            WithSurface(doc, new Floor { Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Floors) },
                P(x0, 0, z), P(x1, 0, z), P(x1, y1, z), P(x0, y1, z));

        /// <summary>
        /// A saved project with a 6 m x 4 m slab on level "L1" at 3 m and an 8 m x 5 m slab on
        /// level "L2" at 6 m, and the analysis database of its main system: the slabs as
        /// structural areas 12 and 13 (by the floors' unique ids), load case 1 with results, and
        /// the system record.
        /// </summary>
        private static Document SlabProject(out UIApplication uiApp, out Floor floor, out Floor upper)
        {
            Document doc = Project(out uiApp);
            // The level elevations match the slabs' heights of 3 m and 6 m, so each floor sits on
            // its own level.
            Level level = Level.Create(doc, m(3)), upperLevel = Level.Create(doc, m(6));
            level.Name = "L1";
            upperLevel.Name = "L2";
            floor = Slab(doc, 0, 6, 4, 3);
            floor.LevelId = level.Id;
            upper = Slab(doc, 0, 8, 5, 6);
            upper.LevelId = upperLevel.Id;

            // The records go into the main system's file rather than the work database that
            // Project initialised.
            string sys = BrareRio.Application.Instance.MainSystemPathName(doc);
            using (var cdb = new FileCdb())
            {
                // Opening has to succeed; otherwise the records below would not be written and the
                // test stops here.
                Assert.Equal(CdbError.NONE, cdb.open(sys));
                // Gives the main system file the same system record that Project gave the work
                // database.
                new BrarerioCdbInitializer(cdb).UpdateSystem(GravityDirectionEnum.AxisZ, "Frame", 1000);
                // The member's Guid is the floor's UniqueId, which is how the design later maps
                // the assigned floor to area 12.
                CdbRecords.WriteRows(cdb.Index, FeaKeys.StructuralMember, 12, new[]
                {
                    new StructuralMemberRecord { id = 12, type = StructuralMemberRecord.Slab, thickness = 0.25, width = 6, height = 4, Guid = floor.UniqueId },
                });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.StructuralMember, 13, new[]
                {
                    new StructuralMemberRecord { id = 13, type = StructuralMemberRecord.Slab, thickness = 0.25, width = 8, height = 5, Guid = upper.UniqueId },
                });
                // A load case and a support force give the calculation results to read.
                CdbRecords.WriteRows(cdb.Index, FeaKeys.LoadCase, 1, new[] { new LoadCaseRecord { id = 1, Title = "Dead load", Action = "G", factorDeadLoad = 1.0 } });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.SupportForces, 1, new[] { new SupportForceRecord { kind = 1, evaluation = 1, pz = -100, Guid = "support" } });
            }
            return doc;
        }

        [Fact]
        public void TheSlabDesignWritesItsInputAndQueuesItsCalculation()
        {
            CommandsAcTests.UseStandIns();
            Pdf.CommandTests.layContentBesideTheAssembly(typeof(Plugin));
            Document doc = SlabProject(out UIApplication uiApp, out Floor floor, out Floor upper);
            // Add and the assignment work on the designs filed under the manager's current
            // document, so that document has to be this one.
            AnalysisDesignManager.Instance.CurrentDocumentHashCode = doc.GetHashCode();
            string outputDir = AnalysisDesignUtil.DesignSubdirectoryPath(doc, DesignCategory.Slab);

            // SlabDesignCmd's steps after its dialog: the user asks for a manual strut angle of
            // 40 degrees and tabulated crack widths
            var cdbPath = DesignDataSourcePath.CreateFromView(doc, uiApp.ActiveUIDocument.ActiveGraphicalView);
            // The data source path comes from the active 3D view that Project set.
            var design = new SlabDesignItem { SourceDatabase = cdbPath.TaggedRelativePath };
            // The settings go through the dialog's view model and back, the way the command
            // applies the user's choices.
            SlabDesignDlgData dlgData = design.CreateViewModel();
            dlgData.DesignName = "Slab A";
            dlgData._compressionStrutAngleMethod = SlabDesignDlgData.CompressionStrutAngleMethodEnum.Manual;
            // The angle is stored in radians: 40 × π / 180 ≈ 0.698; the input file below shows it
            // again as 40.0.
            dlgData.CompressionStrutAngle = 40 * Math.PI / 180;
            dlgData._crackWidthMethod = SlabDesignDlgData.CrackWidthMethodEnum.Tables;
            design.UpdateFromViewModel(dlgData);
            design.CalculationOutputPath = outputDir;
            Assert.True(AnalysisDesignManager.Instance.Add(design));
            // The design is assigned to the floors' analytical models, not to the floors
            // themselves.
            ElementId[] analytical = { floor.GetAnalyticalModelId(), upper.GetAnalyticalModelId() };
            Assert.True(AnalysisDesignWorkflow.AssignDesignToElements<SlabDesignItem>(doc, design.Name, analytical.ToList()));
            // Both analytical models now carry the same name, so a single common name comes back.
            Assert.Equal("Slab A", AnalysisDesignWorkflow.GetDesignName(doc, analytical));

            Assert.True(AnalysisDesignWorkflow.StartSlabDesignCalculation(doc, design));

            // the shipped template with the design's values in place of its placeholders, and
            // the shipped worker file beside it
            string[] lines = File.ReadAllLines(Path.Combine(outputDir, "slab_Slab A.dat"));
            Assert.DoesNotContain(lines, l => l.EndsWith("?"));
            Assert.Contains("#DEFINE DSGNGRP = Slab A", lines);
            // Both slabs' level names are listed in order, L1 from the 3 m floor and L2 from the 6
            // m floor.
            Assert.Contains("#DEFINE RVTLVL = L1, L2", lines);
            // The area ids come from the member records whose Guid matches each assigned floor: 12
            // and 13.
            Assert.Contains("#DEFINE LSAR = 12,13", lines);
            Assert.Contains("#DEFINE COTANG = 40.0", lines);
            Assert.Contains("#DEFINE CRKMOD = TAB", lines);
            // 8 equals the largest width or height among the two member records (6, 4, 8 and 5).
            Assert.Contains("#DEFINE LEN = 8", lines);
            Assert.Contains("#DEFINE SYSTEMTYPE = 3D", lines);
            Assert.True(File.Exists(Path.Combine(outputDir, "slab_design_calc.dat")));

            // the layers' offsets and diameters went into the database for area 12
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(BrareRio.Application.Instance.MainSystemPathName(doc)));
                // Single requires exactly one reinforcement parameter record under area 12.
                byte[] record = CdbRecords.GetAll(cdb.Index, FeaKeys.AreaReinforcementParameters, 12).Single();
                // The record is read as consecutive 8-byte doubles: 0.03 at offset 0, 0.04 at
                // offset 8.
                Assert.Equal(0.03, BitConverter.ToDouble(record, 0));
                Assert.Equal(0.04, BitConverter.ToDouble(record, 8));
            }

            // The queued task is found by its Client, which is the design's handle as a string.
            AnalysisTask task = AnalysisTaskManager.Instance.Tasks.ToList().Single(t => t.Client == design.Handle.ToString());
            // Waits at most 300 × 100 ms = 30 s while the task is still working, then checks it
            // anyway.
            for (int i = 0; i < 300 && task.State == AnalysisTaskState.ANALYSIS_TASK_WORKING; i++)
                Thread.Sleep(100);
            Assert.EndsWith("sps.exe", task.Program);
            // The options begin with the quoted input file name, so a design name containing a
            // space stays one argument.
            Assert.StartsWith("\"slab_Slab A.dat\"", task.Options);
        }

        [Fact]
        public void TheDesignGroupViewsFilterHoldsTheColumnsOfTheChosenGroup()
        {
            SubsystemTests.NewProject(out Document doc);
            // G1 appears twice, so the filter has to pick two of the three columns and leave out
            // the G2 column.
            string[] groups = { "G1", "G2", "G1" };
            var columns = groups.Select(g => new FamilyInstance { Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralColumns) }).ToList();
            using (var t = new Transaction(doc, "design groups"))
            {
                t.Start();
                // The shared parameter has to exist before any column can be given a value for it,
                // so it is created inside the same transaction.
                ProjectParameterFactory.CreateDesignGroupParameter(doc);
                for (int i = 0; i < groups.Length; i++)
                {
                    doc.AddElement(columns[i]);
                    Assert.True(BrareRio.DBUtils.Parameters.setParameter(columns[i], SharedParameter.Parameter.BrareRio_DesignGroup, groups[i]));
                }
                t.Commit();
            }

            // CustomDesignViewDlg's step when the user chooses group G1 (the dialog is a WPF
            // window, which Mono cannot load): the columns by a rule on the shared parameter's element
            var param = SharedParameterElement.Lookup(doc, SharedParameter.getParameterGUID(SharedParameter.Parameter.BrareRio_DesignGroup));
            // The final true makes the string match case-sensitive, so only "G1" exactly matches.
            var rule = new FilterStringRule(new ParameterValueProvider(param.Id), new FilterStringEquals(), "G1", true);
            var ids = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_StructuralColumns).WherePasses(new ElementParameterFilter(rule)).ToElementIds();

            // The expected ids are in the order the columns were added.
            Assert.Equal(new[] { columns[0].Id, columns[2].Id }, ids);
        }

        [Fact]
        public void ElementsShareADesignNameOnlyWhenAllCarryTheSameOne()
        {
            Document doc = SlabProject(out _, out Floor floor, out Floor other);
            AnalysisDesignManager.Instance.CurrentDocumentHashCode = doc.GetHashCode();
            ElementId a = floor.GetAnalyticalModelId(), b = other.GetAnalyticalModelId();

            // When neither element carries a design, the common name is an empty string.
            Assert.Equal(string.Empty, AnalysisDesignWorkflow.GetDesignName(doc, new[] { a, b }));
            Assert.True(AnalysisDesignWorkflow.AssignDesignToElements<SlabDesignItem>(doc, "S1", new List<ElementId> { a }));
            // When only one element carries S1, the names differ and the result is null rather
            // than empty.
            Assert.Null(AnalysisDesignWorkflow.GetDesignName(doc, new[] { a, b }));
            Assert.True(AnalysisDesignWorkflow.AssignDesignToElements<SlabDesignItem>(doc, "S1", new List<ElementId> { b }));
            // With both elements assigned to S1, that shared name is returned.
            Assert.Equal("S1", AnalysisDesignWorkflow.GetDesignName(doc, new[] { a, b }));
            // moving one slab to another design leaves S1 with the other slab only
            Assert.True(AnalysisDesignWorkflow.AssignDesignToElements<SlabDesignItem>(doc, "S2", new List<ElementId> { b }));
            Assert.Null(AnalysisDesignWorkflow.GetDesignName(doc, new[] { a, b }));
            SlabDesignItem s1 = AnalysisDesignManager.Instance.GetTypedDesignItems<SlabDesignItem>().Single(d => d.Name == "S1");
            // S1 keeps a's analytical model as its only follower, identified by its integer
            // element id.
            Assert.Equal(a.IntegerValue, s1.Followers.Single().ElementId);
        }

        [Fact]
        public void StoredSlabDesignsComeBackWithTheirSettingsAndElements()
        {
            Document doc = SlabProject(out _, out Floor floor, out _);
            AnalysisDesignManager.Instance.CurrentDocumentHashCode = doc.GetHashCode();
            Assert.True(AnalysisDesignWorkflow.AssignDesignToElements<SlabDesignItem>(doc, "S1", new List<ElementId> { floor.GetAnalyticalModelId() }));
            SlabDesignItem design = AnalysisDesignManager.Instance.GetTypedDesignItems<SlabDesignItem>().Single();
            // Settings of different kinds are changed, so the round trip has to carry enums, a
            // layer's diameter and the black list.
            design.PunchingDesignMethod = SlabDesignDlgData.PunchingDesignMethodEnum.Check;
            design.CrackWidthLoadCombinationType = CombinationRule.ActionTypeEnum.FR;
            design.Layers[3].BarDiameter = 0.016;
            design.RevitLoadCombinationBlackList.Add("LC 7");

            // Stores into the document, empties the catalogue and restores, so everything checked
            // below has come back from storage.
            AnalysisDesignWorkflow.StoreAnalysisDesignManagerData(doc);
            AnalysisDesignManager.Instance.Clear();
            AnalysisDesignWorkflow.RestoreAnalysisDesignManagerData(doc);

            SlabDesignItem restored = AnalysisDesignManager.Instance.GetTypedDesignItems<SlabDesignItem>().Single();
            Assert.Equal("S1", restored.Name);
            // The follower's UniqueId is that of the analytical model element, not of the floor.
            Assert.Equal(doc.GetElement(floor.GetAnalyticalModelId()).UniqueId, restored.Followers.Single().UniqueId);
            Assert.Equal(SlabDesignDlgData.PunchingDesignMethodEnum.Check, restored.PunchingDesignMethod);
            Assert.Equal(CombinationRule.ActionTypeEnum.FR, restored.CrackWidthLoadCombinationType);
            // The restored design still has its four layers.
            Assert.Equal(4, restored.Layers.Count);
            Assert.Equal(0.016, restored.Layers[3].BarDiameter);
            Assert.Equal(new[] { "LC 7" }, restored.RevitLoadCombinationBlackList);
        }

        [Fact]
        public void AReplicatedSlabDesignKeepsTheFourLayersOfItsTemplate()
        {
            var template = new SlabDesignItem("S1");
            template.Layers[3].BarDiameter = 0.016;

            // Replicate takes the new name and returns the base type, hence the cast.
            var replica = (SlabDesignItem)template.Replicate("S2");

            Assert.Equal(4, replica.Layers.Count);
            // The layers keep their names and order, and the changed diameter of the fourth layer
            // is carried over.
            Assert.Equal(template.Layers.Select(l => l.Name), replica.Layers.Select(l => l.Name));
            Assert.Equal(0.016, replica.Layers[3].BarDiameter);
        }
    }
}
