using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Analysis.Export;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using AreaLoad = Autodesk.Revit.DB.Structure.AreaLoad;

namespace BrareRio.Tests.SystemGenerate
{
    /// <summary>
    /// The subsystem and building graph jobs of part 009 on the two-storey building: subsystem 3D
    /// views (job 28), supports below a selection (job 18), transfer loads from the upper subsystem
    /// (job 27), storey properties (job 20), the isolation of supporting elements (job 14) and the
    /// column chain check of the analytical check (job 11) and area loads on analytical surfaces
    /// (job 63).
    /// </summary>
    [Collection("ProgramStandIns")]
    public class BuildingJobTests
    {
        /// <summary>Runs a command's work behind its licence check (subExecute) as Execute would: with its command data set.</summary>
        internal static Result Run(ExternalCommandBase command, UIApplication uiApp)
        {
            var data = new ExternalCommandData(uiApp);
            // Sets the command's private context field so the command sees its data as Execute
            // would have set it. If the field is renamed, GetField returns null and this line
            // throws.
            typeof(ExternalCommandBase).GetField("m_commandContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(command, data);
            var args = new object[] { data, string.Empty, new ElementSet() };
            // Calls subExecute directly, with an empty message and element set, which skips the
            // licence check. Any exception from the command arrives wrapped in a
            // TargetInvocationException.
            return (Result)command.GetType().GetMethod("subExecute", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(command, args);
        }

        [Fact]
        public void ASubsystemViewShowsTheChosenFloorWithItsSupportingColumnAndCarriesTheSubsystemName()
        {
            var b = new Building();
            b.AddSubsystemView("Existing");    // binds the subsystem name parameter to views, as a project has it

            var builder = new SubsystemViewBuilder(new UIDocument(b.Doc));
            Assert.True(builder.IsReady);
            View3D view = builder.CreateSubsystemView(new List<ElementId> { b.F1.Id }, "3D / Subsystem L1", b.View, true);

            Assert.Equal("3D / Subsystem L1", view.Name);
            // The parameter holds the view name without its "3D / " prefix.
            Assert.True(BrareRio.DBUtils.Parameters.readParameter(view, SharedParameter.Parameter.BrareRio_SubsystemName, out string name));
            Assert.Equal("Subsystem L1", name);
            Assert.True(view.ShowsElement(b.F1));
            // Columns are checked through their analytical models, not through the physical
            // elements.
            Assert.True(view.ShowsElement(b.C1.GetAnalyticalModel()));
            Assert.False(view.ShowsElement(b.F2));
            Assert.False(view.ShowsElement(b.C2.GetAnalyticalModel()));
        }

        [Fact]
        public void SubsystemViewNamesAreCleanedAndMadeUnique()
        {
            // "%" becomes a space and the surrounding spaces and dot are trimmed: " Level%2 . "
            // gives "Level 2".
            Assert.Equal("Level 2", SubsystemViewBuilder.SmoothSubsystemName(" Level%2 . "));
            Assert.Equal(string.Empty, SubsystemViewBuilder.SmoothSubsystemName("  "));
            // A null name gives the bare prefix; a name already taken gets " (1)".
            Assert.Equal("3D / Subsystem", SubsystemViewBuilder.CreateSubsystemViewnameProposal(null, new List<string>()));
            Assert.Equal("3D / Subsystem L1 (1)", SubsystemViewBuilder.CreateSubsystemViewnameProposal("L1", new List<string> { "3D / Subsystem L1" }));
        }

        [Fact]
        public void SupportsAreCreatedWhereTheSelectedFloorRestsOnItsColumn()
        {
            var b = new Building();
            b.UiApp.ActiveUIDocument.Selection.SetElementIds(new[] { b.F1.Id });

            Assert.Equal(Result.Succeeded, Run(new CreateSubsystemSupports(), b.UiApp));

            // Single fails if the column gets no support or more than one.
            BoundaryConditions support = new FilteredElementCollector(b.Doc).OfClass(typeof(BoundaryConditions)).Cast<BoundaryConditions>().Single();
            Assert.Equal(b.C1.GetAnalyticalModelId(), support.HostElementId);
            Assert.Equal(BoundaryConditionsType.Point, support.GetBoundaryConditionsType());
            // The support sits on the first end point of C1's analytical curve.
            Assert.True(support.Point.IsAlmostEqualTo(b.C1.GetAnalyticalModel().GetCurve().GetEndPoint(0)));
        }

        [Fact]
        public void IsolatingTheSupportingElementsShowsTheFloorWithTheColumnBelow()
        {
            var b = new Building();
            b.UiApp.ActiveUIDocument.Selection.SetElementIds(new[] { b.F1.Id });

            Assert.Equal(Result.Succeeded, Run(new IsolateSupportingElementsTemporarily(), b.UiApp));

            const TemporaryViewMode isolation = TemporaryViewMode.TemporaryHideIsolate;
            Assert.True(b.View.IsElementVisibleInTemporaryViewMode(isolation, b.F1.Id));
            Assert.True(b.View.IsElementVisibleInTemporaryViewMode(isolation, b.C1.GetAnalyticalModelId()));
            Assert.False(b.View.IsElementVisibleInTemporaryViewMode(isolation, b.C2.GetAnalyticalModelId()));
            Assert.False(b.View.IsElementVisibleInTemporaryViewMode(isolation, b.F2.Id));
        }

        [Fact]
        public void SupportForcesOfTheUpperSubsystemBecomeLoadsOnTheSubsystemBelow()
        {
            var b = new Building();
            View3D lowerView = b.AddSubsystemView("Level 1", b.F1, b.C1);
            b.AddSubsystemView("Level 2", b.F2, b.C2);
            using (var t = new Transaction(b.Doc, "load case"))
            {
                t.Start();
                // Number 1 must match the LoadCaseId of the forces below, or the transfer finds no
                // load case.
                LoadCase.Create(b.Doc, "Dead load", ElementId.InvalidElementId, ElementId.InvalidElementId).Number = 1;
                t.Commit();
            }
            BuildingGraph graph = BuildingManager.GetInitializedInstance(b.Doc).BuildingGraph;
            var subsystems = new FEASubsystemManager(b.Doc, graph);
            // The subsystems are read from the views added above, so those views must exist first.
            subsystems.CollectSubsystemsFromViews();

            // the subsystem of level 2 rests on level 1 through its column C2
            FEASubsystem lower = subsystems.GetSubsystemOfView(lowerView.Id);
            FEASubsystem upper = subsystems.GetNextUpperSubsystem(lower);
            Assert.Equal("Level 2", upper.Name);
            Assert.Equal(new[] { b.C2.Id }, upper.SupportingElements);
            // Level 2 is the top, so nothing lies above it.
            Assert.Null(subsystems.GetNextUpperSubsystem(upper));

            // C2's support force of load case 1 (120 kN) and a negligible one of C1 in the same case
            var forces = new BrareRio.Analysis.Data.SupportForce[]
            {
                new BrareRio.Analysis.Data.SupportPointForces { LoadCaseId = 1, Guid = b.C2.UniqueId, PZ = 120.0 },
                new BrareRio.Analysis.Data.SupportPointForces { LoadCaseId = 1, Guid = b.C1.UniqueId, PZ = 0.005 },
            };
            ExportManager.InitializeDefaultConverter(b.Doc);
            var factory = new LoadTransferExportablesFactory(b.Doc, graph, ExportManager.SystemConverter);
            // Both forces belong to load case 1, so they become a single load.
            IExportable load = Assert.Single(factory.CreateExportables(upper, lower, forces, 0));

            // the whole force (the negligible part added) acts down on the floor below, where C2 stands
            var pointLoad = Assert.IsType<SubsystemActingPointLoad>(load);
            Assert.Equal(1, pointLoad.LoadCase.Number);
            // Positive PZ acts downward: -(120 + 0.005) = -120.005, checked to 1e-9.
            Assert.True(pointLoad.Force.IsAlmostEqualTo(new XYZ(0, 0, -120.005), 1e-9));
            // Metres are divided by Building.Ft, as in the storey test: the point is (5 m, 5 m, 3
            // m).
            Assert.True(pointLoad.Location.IsAlmostEqualTo(new XYZ(5 / Building.Ft, 5 / Building.Ft, 3 / Building.Ft)));
        }

        /// <summary>
        /// The analytical check's column chain test (its command opens a WPF dialog first, which
        /// does not run here): C2 stands over C1 but rests on the floor between them, which the
        /// failure report names.
        /// </summary>
        [Fact]
        public void TheCheckReportsStackedColumnsThatAreNotConnectedDirectly()
        {
            var b = new Building();
            BuildingGraph graph = BuildingManager.GetInitializedInstance(b.Doc).BuildingGraph;
            // The failure messages are static and shared, so they are cleared before and after the
            // check. Otherwise the count would take in other tests' messages.
            BrareRio.Revit.Supplements.FailureHandler.ClearMessages();

            // The private static check is found by name, so renaming it makes GetMethod return
            // null.
            typeof(BuildingManagerCheckModel).GetMethod("CheckSubjacentColumns", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { b.C2.Id, b.Doc, b.View, graph, 1.0 });

            Assert.Equal(1, BrareRio.Revit.Supplements.FailureHandler.CountMessages());
            // The report names the lower column first, then the upper one.
            Assert.Equal(new[] { b.C1.Id.IntegerValue, b.C2.Id.IntegerValue }, BrareRio.Revit.Supplements.FailureHandler.GetFailures().Select(f => f.element));
            BrareRio.Revit.Supplements.FailureHandler.ClearMessages();
        }

        [Fact]
        public void AreaLoadsArePutOnTheSelectedAnalyticalSurfaces()
        {
            var b = new Building();
            // The physical column C1 is selected too, but only the floor's analytical surface gets
            // a load.
            b.UiApp.ActiveUIDocument.Selection.SetElementIds(new[] { b.F1.GetAnalyticalModelId(), b.C1.Id });

            Assert.Equal(Result.Succeeded, Run(new CreateHostedAreaLoads(), b.UiApp));

            AreaLoad load = new FilteredElementCollector(b.Doc).OfClass(typeof(AreaLoad)).Cast<AreaLoad>().Single();
            Assert.Equal(b.F1.GetAnalyticalModelId(), load.HostElementId);
            Assert.True(load.ForceVector1.IsAlmostEqualTo(new XYZ(0, 0, -10)));
        }

        [Fact]
        public void StoreyPropertiesAreComputedPerLevelAndWrittenToExcel()
        {
            var b = new Building();
            var analyser = new StoreyPropertiesAnalyser(b.Doc, new StoreyPropertiesSettings());
            // There is one result per level, in level order.
            List<StoreyPropertiesResults> results = analyser.AnalyseStoreys(StoreyPropertiesAnalyser.DetermineStoreysToAnalyse(b.Doc));

            Assert.Equal(new[] { "L1", "L2" }, results.Select(r => r.LevelName));
            // 10 m x 10 m x 0.2 m of concrete (2500 kg/m3), its centre at (5 m, 5 m)
            Assert.Equal(50000.0, results[0].Mass, 6);
            Assert.Equal(5 / Building.Ft, results[0].XM, 6);

            // The file goes next to the project, so the document needs a path with a directory.
            string xlsx = Path.Combine(Path.GetDirectoryName(b.Doc.PathName), "storeys.xlsx");
            var exporter = new XlsxExporter(b.Doc);
            exporter.AddTable(results, "Storey Properties");
            Assert.True(exporter.Export(xlsx));
            using (SpreadsheetDocument book = SpreadsheetDocument.Open(xlsx, false))
            {
                WorkbookPart wb = book.WorkbookPart;
                Sheet sheet = wb.Workbook.Sheets.Elements<Sheet>().Single(s => s.Name == "Storey Properties");
                var rows = ((WorksheetPart)wb.GetPartById(sheet.Id)).Worksheet.Descendants<Row>().ToList();
                // A header row plus one row per storey.
                Assert.Equal(3, rows.Count);
                Cell first = rows[1].Elements<Cell>().First();
                // A shared-string cell holds an index into the SharedStringTable; any other cell
                // holds its text directly.
                string text = first.DataType != null && first.DataType.Value == CellValues.SharedString
                    ? wb.SharedStringTablePart.SharedStringTable.ElementAt(int.Parse(first.CellValue.Text)).InnerText : first.CellValue.Text;
                Assert.Equal("L1", text);
            }
        }
    }
}
