using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ResultsBuilder;
using Autodesk.Revit.DB.ResultsBuilder.Storage;
using Autodesk.Revit.DB.Structure;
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
        /// (written through the CDB replacement) holds load case 1 and the beam's normal forces at
        /// xi 0, 0.5 and 1.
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
                writeSystem(cdb);
                var lc = new LoadCaseRecord { id = 1, factorDeadLoad = 1.0, Title = "Dead load" };
                CdbRecords.WriteRows(cdb.Index, FeaKeys.LoadCase, 1, new[] { lc });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.MemberForces, 1, new[] { 0.0, 0.5, 1.0 }
                    .Select(xi => new MemberForceRecord { kind = 1, xi = xi, x = 10 * xi, n = 2.5 - xi, my = 4 * xi * (1 - xi), Guid = guid }).ToArray());
            }
            return doc;
        }

        /// <summary>The system record: a 3D system with gravity along Z.</summary>
        private static unsafe void writeSystem(ICdb cdb)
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
        public void ImportedResultsAreShownInTheActiveView()
        {
            Document doc = BeamProject(out Element beam, out LoadCase lc, out string cdbPath);
            import(doc, cdbPath, new Dictionary<int, (string, ElementId)> { { 1, ("1: Dead load", lc.Id) } });
            string group = ResultsAccess.CreateResultsAccess(doc).ResultsPackages.Single().Name;
            var view = new View3D { Name = "3D" };
            doc.AddElement(view);

            // the ribbon button switches the result display of the view on
            Assert.True(ResultsVisualiser.ShowAnalysisResultsActiveView(view));
            var visualiser = ResultsVisualiser.Instance.GetVisualiserForView(view);
            Assert.True(visualiser.ConfigData.IsEnabled);
            // the results of the package's load case, read as the background loader's Revit-context
            // step reads them (the loader and its progress window are WPF), drawn into the view's
            // analysis display as the view's visualiser draws them
            var source = new ResultPackageResults(doc, group);
            Assert.True(source.UpdateCases());
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(ResultPackageResults).GetMethod("collectResultCutlines", flags).Invoke(source, null);
            typeof(ResultPackageResults).GetMethod("readResultsForCase", flags).Invoke(source, new object[] {
                ResultsAccess.CreateResultsAccess(doc).ResultsPackages.Single(), CaseType.Loadcase, 1, null, null, 0, 1.0 });
            var beamResults = source.GetCaseResult(CaseType.Loadcase, 1).GetElementResults(beam.UniqueId);
            var sfm = Autodesk.Revit.DB.Analysis.SpatialFieldManager.CreateSpatialFieldManager(view, 1);
            int schema = sfm.RegisterResult(new Autodesk.Revit.DB.Analysis.AnalysisResultSchema("N", "normal force"));
            beamResults.GetElementResult(CategoryType.beam, ResultType.Nodal, DisplayType.scalar).AddResult(sfm, DisplayValue.member_N, schema);

            var shown = sfm.GetSpatialFieldPrimitives().Select(i => sfm.GetPrimitiveValues(i)).Where(v => v != null).Single().Value;
            // kN again, from the package's N
            Assert.Equal(new[] { 2.5, 2.0, 1.5 }, shown.Value.Values.Select(v => Math.Round(v.Values[0], 6)));
            File.Delete(cdbPath);
        }
    }
}
