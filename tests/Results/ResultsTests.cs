using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ResultsBuilder;
using Autodesk.Revit.DB.ResultsBuilder.Storage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.DB;
using elbenor.fea;
using Xunit;
using CategoryType = BrareRio.Analysis.CategoryType;

namespace BrareRio.Tests.Results
{
    public class ResultsTests
    {
        private const double Ft = 0.3048;

        /// <summary>
        /// A project with a 10 m beam along X (analytical line) and the Revit load case 1; the CDB
        /// (written through the CDB replacement) holds load cases 1 and 2 and the beam's normal forces
        /// at xi 0, 0.5 and 1.
        /// </summary>
        private static Document BeamProject(out Element beam, out LoadCase loadCase, out string cdbPath)
        {
            var doc = new Document();
            beam = new FamilyInstance { Name = "Beam 1", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralFraming) };
            doc.AddElement(beam);
            var model = new AnalyticalModel(beam.Id);
            model.Curves.Add(Line.CreateBound(XYZ.Zero, new XYZ(10 / Ft, 0, 0)));
            doc.AddElement(model);
            loadCase = new LoadCase { Name = "Dead load", Number = 1 };
            doc.AddElement(loadCase);

            string guid = beam.UniqueId;
            cdbPath = Path.Combine(Path.GetTempPath(), "results_" + Guid.NewGuid().ToString("N") + ".cdb");
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(cdbPath));
                WriteSystem(cdb);
                var lc = new LoadCaseRecord { id = 1, factorDeadLoad = 1.0, Title = "Dead load" };
                CdbRecords.WriteRows(cdb.Index, FeaKeys.LoadCase, 1, new[] { lc });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.LoadCase, 2, new[] { new LoadCaseRecord { id = 2, Title = "Live load" } });
                foreach (int lcId in new[] { 1, 2 })
                    CdbRecords.WriteRows(cdb.Index, FeaKeys.MemberForces, lcId, new[] { 0.0, 0.5, 1.0 }
                        .Select(xi => new MemberForceRecord { kind = 1, xi = xi, x = 10 * xi, n = lcId * (2.5 - xi), my = 4 * xi * (1 - xi), Guid = guid }).ToArray());
            }
            return doc;
        }

        /// <summary>The system record: a 3D system with gravity along Z.</summary>
        internal static unsafe void WriteSystem(ICdb cdb)
        {
            byte[] record = new byte[BrarerioSystem.RecordSize];
            BitConverter.GetBytes(0).CopyTo(record, 0);
            System.Text.Encoding.Unicode.GetBytes("S1").CopyTo(record, 4);
            BitConverter.GetBytes(1000).CopyTo(record, 4 + 2 * BrarerioSystem.TitleChars);
            BitConverter.GetBytes(1).CopyTo(record, 8 + 2 * BrarerioSystem.TitleChars);
            fixed (byte* p = record)
                Assert.Equal(CdbError.NONE, cdb.write(BrarerioSystem.SystemKwh, BrarerioSystem.SystemKwl, p, (ulong)record.Length, CdbReadWriteMode.kNew));
        }

        /// <summary>The importer's step after its dialog (WPF, which does not run here): the user's choice is passed in.</summary>
        private static void import(Document doc, string cdbPath, Dictionary<int, (string Title, ElementId ElementId)> loadcases)
        {
            var importer = (ResultsImporter)Activator.CreateInstance(typeof(ResultsImporter), true);
            typeof(ResultsImporter).GetField("_doc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(importer, doc);
            typeof(ResultsImporter).GetMethod("importAndCreateResultPackage", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(importer, new object[] { cdbPath, "S1", false, loadcases, new Dictionary<int, string>() });
        }

        [Fact]
        public void CdbResultsAreImportedIntoAStaticResultPackage()
        {
            Document doc = BeamProject(out Element beam, out LoadCase lc, out string cdbPath);
            import(doc, cdbPath, new Dictionary<int, (string, ElementId)> { { 1, ("1: Dead load", lc.Id) } });

            var package = ResultsAccess.CreateResultsAccess(doc).ResultsPackages.Single();
            Assert.Equal("S1", package.ModelName);
            Assert.Equal(ResultPackageType.Static, ResultsImporter.DecodeAnalysisInfo(package.AnalysisInfo, out int dcId, out _));
            Assert.Equal(-1, dcId);
            // kN in the CDB, N in the package; stations in metres along the beam
            var graph = package.GetLineGraphs(new[] { beam.Id }, new[] { lc.Id }, new[] { LinearResultType.BarForceNStart }).Single();
            Assert.Equal(new[] { 2500.0, 2000.0, 1500.0 }, graph.Points.Select(p => Math.Round(p.V, 6)));
            Assert.Equal(new[] { 0.0, 5.0, 10.0 }, graph.Points.Select(p => Math.Round(p.U, 6)));
            // only the chosen load case is imported
            Assert.Equal(new[] { lc.Id }, package.LoadCaseIds);
            File.Delete(cdbPath);
        }

        /// <summary>
        /// A beam's required reinforcement, as beam (kind 1) or design element (kind 3) results (design
        /// case 1: lower 12, upper 3 cm2), is imported into a reinforcement package with the upper
        /// value on top and the lower one at the bottom.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void BeamReinforcementIsImportedWithTheUpperValueOnTop(int kind)
        {
            Document doc = BeamProject(out Element beam, out _, out string cdbPath);
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(cdbPath));
                CdbRecords.WriteRows(cdb.Index, FeaKeys.Reinforcement, 1, new[] { 0.0, 1.0 }
                    .Select(xi => new ReinforcementRecord { kind = kind, id = 1, xi = xi, as0 = 12.0, as1 = 3.0, Guid = beam.UniqueId }).ToArray());
            }
            var importer = (ResultsImporter)Activator.CreateInstance(typeof(ResultsImporter), true);
            typeof(ResultsImporter).GetField("_doc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(importer, doc);
            typeof(ResultsImporter).GetMethod("importAndCreateResultPackage", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(importer, new object[] { cdbPath, "S1", false, new Dictionary<int, (string, ElementId)>(), new Dictionary<int, string> { { 1, "1: ULS" } } });

            var package = ResultsAccess.CreateResultsAccess(doc).ResultsPackages.Single();
            Assert.Equal(ResultPackageType.Reinforcement, ResultsImporter.DecodeAnalysisInfo(package.AnalysisInfo, out _, out _));
            var graphs = package.GetLineGraphs(new[] { beam.Id }, new List<ElementId>(), new[] { LinearResultType.LongitudinalTop, LinearResultType.LongitudinalBottom });
            Assert.Equal(new[] { 3.0, 3.0 }, graphs.Single(g => g.ResultType == LinearResultType.LongitudinalTop).Points.Select(p => p.V));
            Assert.Equal(new[] { 12.0, 12.0 }, graphs.Single(g => g.ResultType == LinearResultType.LongitudinalBottom).Points.Select(p => p.V));
            File.Delete(cdbPath);
        }

        /// <summary>
        /// Moments at repeated positions without a shear jump leave one segment to smooth: the
        /// points are kept as they are. A pure-shear state (sx = sy = 0, tau = 5) has its major
        /// principal value along the bisector of local x and y.
        /// </summary>
        [Fact]
        public void SmoothingWithOneSegmentKeepsThePointsAndPureShearHasItsPrincipalAxisAt45Degrees()
        {
            ElementResultLine.SmootheBendingMoments(new[] { 0.0, 1.0, 1.0 }, new[] { 0.0, 5.0, 5.0 }, new[] { 2.0, 2.0, 2.0 }, out var xi, out var moments);
            Assert.Equal(new[] { 0.0, 1.0, 1.0 }, xi);
            Assert.Equal(new[] { 0.0, 5.0, 5.0 }, moments);

            var args = new object[] { 0.0, 0.0, 5.0, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, null, null, 0.0, 0.0 };
            typeof(SourceResults).GetMethod("calcMainValue", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
            var s1 = (XYZ)args[6];
            Assert.Equal(5.0, (double)args[8], 6);
            Assert.Equal(5.0 / Math.Sqrt(2), s1.X, 6);
            Assert.Equal(5.0 / Math.Sqrt(2), s1.Y, 6);
        }

        [Fact]
        public void DesignCaseIsCodedIntoTheAnalysisInfoAndDecodedBack()
        {
            Assert.Equal(ResultPackageType.Reinforcement, ResultsImporter.DecodeAnalysisInfo("Reinforcement - 3: ULS", out int id, out string title));
            Assert.Equal(3, id);
            Assert.Equal("ULS", title);
            Assert.Equal(ResultPackageType.Mesh, ResultsImporter.DecodeAnalysisInfo("Mesh", out id, out _));
            Assert.Equal(-1, id);
            // a second colon or dash cannot be decoded
            Assert.Equal(ResultPackageType.Unknown, ResultsImporter.DecodeAnalysisInfo("Reinforcement - 3: ULS: A", out id, out _));
            Assert.Equal(ResultPackageType.Unknown, ResultsImporter.DecodeAnalysisInfo("Reinforcement - 3: ULS-SLS", out id, out _));
        }

        [Fact]
        public void TheActiveViewButtonSwitchesTheResultDisplayOnAndOffAndTheViewKeepsIt()
        {
            var doc = new Document();
            var view = new View3D { Name = "3D" };
            doc.AddElement(view);
            var data = new ExternalCommandData(new UIApplication { ActiveUIDocument = new UIDocument(doc) { ActiveView = view } });
            string message = string.Empty;

            Assert.Equal(Result.Succeeded, new VisualiseAnalysisResultsActiveViewCmd().Execute(data, ref message, new ElementSet()));
            Assert.True(ResultsVisualiser.Instance.GetVisualiserForView(view).ConfigData.IsEnabled);
            // nothing is stored with the view while the display is on
            ResultsVisualiser.Instance.Cleanup(doc);
            Assert.Null(ResultsVisualiser.Instance.GetVisualiserForView(view));

            Assert.Equal(Result.Succeeded, new VisualiseAnalysisResultsActiveViewCmd().Execute(data, ref message, new ElementSet()));
            Assert.True(ResultsVisualiser.Instance.GetVisualiserForView(view).ConfigData.IsEnabled);
            ResultsVisualiser.Instance.GetVisualiserForView(view).ConfigData.ShowLegend = false;
            // switched off, the settings are written into the view and come back from it
            var r = new VisualiseAnalysisResultsActiveViewCmd().Execute(data, ref message, new ElementSet());
            Assert.True(r == Result.Succeeded, message);
            ResultsVisualiser.Instance.Cleanup(doc);
            var restored = ResultsVisualiser.Instance.GetVisualiserForView(view).ConfigData;
            Assert.False(restored.IsEnabled);
            Assert.False(restored.ShowLegend);
        }

        /// <summary>
        /// The start-up's (009's initializer's) subscribers to the result display triggers outlive the
        /// application started in a test; dropped, so a later toggle or import here does not run the
        /// update of the result views, which draws through WPF, at once.
        /// </summary>
        internal static void DropDisplayTriggerSubscribers()
        {
            typeof(ResultsVisualiser).GetField("OnTriggerResultVisualisation", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ResultsVisualiser.Instance, null);
            typeof(ResultsImporter).GetField("OnTriggerResultImport", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Job 41: the toggle command still succeeds in the host; with the add-ins started as the host
        /// starts them, it leaves the update of the visible result views queued for the Revit context.
        /// </summary>
        [Fact]
        public void TheToggleSucceedsInTheHostAndQueuesTheUpdateOfTheVisibleResultViews()
        {
            var (exitCode, output) = BrareRio.Tests.Start.StartTests.host(Path.Combine("..", "..", "example.model"), "run", "VisualiseAnalysisResultsActiveViewCmd");
            Assert.True(exitCode == 0, output);
            Assert.Contains("Result: Succeeded", output);

            var doc = new Document();
            var view = new View3D { Name = "3D" };
            doc.AddElement(view);
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) { ActiveView = view } };
            BrareRio.Application app = BrareRio.Tests.Start.AnalysisStartTests.StartAddIn(uiApp);
            try
            {
                string message = string.Empty;
                Assert.Equal(Result.Succeeded, new VisualiseAnalysisResultsActiveViewCmd().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()));
                var queue = (Queue<KeyValuePair<BrareRio.Application.RevitContextHandler, object>>)typeof(BrareRio.Application)
                    .GetField("m_revitContextQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
                var queued = Assert.Single(queue);
                Assert.Equal(nameof(ResultsDisplayWorker.UpdateVisibleResultViews), queued.Key.Method.Name);
                Assert.Same(view, queued.Value);
            }
            finally
            {
                BrareRio.Tests.Start.AnalysisStartTests.StopAddIn(app, uiApp);
                ResultsVisualiser.Instance.Cleanup(doc);
            }
        }

        /// <summary>
        /// A new display (as both commands make it) starts as the forces template: the forces of the
        /// members and areas, which is what the view's drawing reads; the reinforcement template shows
        /// the design cases' reinforcement.
        /// </summary>
        [Fact]
        public void ANewDisplayStartsAsTheForcesTemplate()
        {
            var templates = new DocumentResultsDisplayConfigTemplateManager().GetTemplates().ToDictionary(t => t.Name, t => t.Data);
            var config = new ResultsDisplayConfigContentDlgData();

            Assert.Equal(templates["PROPS_FORCES_TEMPLATES"].Displayed, config.Displayed);
            Assert.Equal<DisplayValue>(new[] { DisplayValue.member_N, DisplayValue.member_VY, DisplayValue.member_VZ, DisplayValue.member_MY, DisplayValue.member_MZ },
                config.GetConfig().GetDisplayConfig(CategoryType.column).Select(r => r.DisplayValue).ToArray());
            Assert.Contains(config.GetConfig().GetDisplayConfig(CategoryType.wall), r => r.DisplayValue == DisplayValue.area_MXX && r.ResultType == ResultType.Nodal && r.DisplayType == DisplayType.scalar);
            Assert.DoesNotContain(config.Displayed, r => r.Item4 == DisplayValue.area_MESH || r.Item1 == CategoryType.support);

            var reinforcement = templates["PROPS_REINFORCEMENT_TEMPLATES"];
            Assert.Equal(CaseType.Designcase, reinforcement.CaseMode);
            Assert.Equal<CategoryType>(new[] { CategoryType.reinforcement_beam, CategoryType.reinforcement_column, CategoryType.reinforcement_slab, CategoryType.reinforcement_wall },
                reinforcement.Displayed.Select(r => r.Item1).Distinct().ToArray());
            Assert.Contains((CategoryType.reinforcement_slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_LowerTransverse), reinforcement.Displayed);
        }

        /// <summary>
        /// The update of the result views hands each display the systems and their cases; where none
        /// is chosen the first system and its first case are taken, a system chosen by the view stays.
        /// </summary>
        [Fact]
        public void WithNoChoiceTheFirstSystemAndItsFirstCaseAreTaken()
        {
            var systems = new List<string> { "Frame", "Deck" };
            var cases = new Dictionary<int, Dictionary<CaseType, List<string>>>
            {
                { 0, new Dictionary<CaseType, List<string>> { { CaseType.Loadcase, new List<string> { "1 : Dead load - LC", "2 : Live load - LC" } }, { CaseType.Designcase, new List<string>() } } },
                { 1, new Dictionary<CaseType, List<string>> { { CaseType.Loadcase, new List<string> { "7 : Wind - LC" } }, { CaseType.Designcase, new List<string>() } } },
            };

            var config = new ResultsDisplayConfigContentDlgData();
            config.FillComboBoxes(systems, cases);
            Assert.Equal(0, config.SelectedSystemIndex);
            Assert.Equal(new object[] { "1 : Dead load - LC", "2 : Live load - LC" }, config.LoadCases);
            Assert.Equal(0, config.SelectedLoadCaseIndex);

            var chosen = new ResultsDisplayConfigContentDlgData { SelectedSystemIndex = 1 };
            chosen.FillComboBoxes(systems, cases);
            Assert.Equal(1, chosen.SelectedSystemIndex);
            Assert.Equal(new object[] { "7 : Wind - LC" }, chosen.LoadCases);
            Assert.Equal(0, chosen.SelectedLoadCaseIndex);
        }
    }
}
