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
    }
}
