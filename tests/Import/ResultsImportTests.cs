/*
 * Runs the results import end to end. BeamProject builds a document with a beam and a floor and
 * writes a CDB whose structural line and region carry their UniqueIds. Each test hands the
 * elements, a package type and an ImportConfigData to ResultsPackageCdb inside a transaction.
 * InitCdb must succeed on the CDB path before CreateResultsPackage fills the package. The test
 * then reads the package by element, load case and result name, and deletes the project folder and
 * CDB file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlvoRix;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ResultsBuilder;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Import;
using BrareRio.Analysis.Import.Dialogs;
using BrareRio.DB;
using Xunit;

namespace BrareRio.Tests.Import
{
    public unsafe class ResultsImportTests
    {
        /// <summary>
        /// A saved project with one beam (2 m along X, analytical line) and one floor; in the CDB
        /// (written through the CDB replacement) structural line 7 carries the beam's GUID and
        /// structural region 2 (the quad's) the floor's.
        /// </summary>
        private static Document BeamProject(out Element beam, out Element floor, out string cdbPath)
        {
            // The project gets its own temporary folder, which is deleted as a whole at the end of
            // each test.
            string dir = Path.Combine(Path.GetTempPath(), "import_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var doc = new Document { PathName = Path.Combine(dir, "frame.rvt") };
            beam = new Element { Name = "Beam 1", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralFraming) };
            doc.AddElement(beam);
            var model = new AnalyticalModel(beam.Id);
            // Revit lengths are in feet, so 2 m is 2 / 0.3048.
            model.Curves.Add(Line.CreateBound(XYZ.Zero, new XYZ(2 / 0.3048, 0, 0)));
            doc.AddElement(model);
            floor = new Element { Name = "Floor 1", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Floors) };
            doc.AddElement(floor);

            // Model supplies the nodes, beam, quad, load cases and results. The structural line
            // and region added here tie its beam and quad to the document's elements by UniqueId.
            using (FileCdb cdb = TestCdb.Model())
            {
                TestCdb.Put(cdb, 31, 7, new cs_gln { m_id = 0 });
                var slnBeam = new cs_sln_beam { m_id = 101 };
                slnBeam.m_nq[0] = 5;
                TestCdb.Append(cdb, 31, 7, slnBeam);
                var guid = new cs_sln_guid { m_id = 999 };
                TestCdb.Pack(guid.m_idbim, beam.UniqueId);
                TestCdb.Append(cdb, 31, 7, guid);
                TestCdb.Put(cdb, 32, 2, new cs_gar { m_id = 0 });
                var areaGuid = new cs_sar_guid { m_id = 999 };
                TestCdb.Pack(areaGuid.m_idbim, floor.UniqueId);
                TestCdb.Append(cdb, 32, 2, areaGuid);
                // Only the path leaves the using block; all records are written by then, and the
                // import opens the file again from the path.
                cdbPath = cdb.getPath();
            }
            return doc;
        }

        [Fact]
        public void AnalysisResultsOfTheCdbAreImportedIntoAResultsPackage()
        {
            Document doc = BeamProject(out Element beam, out Element floor, out string cdbPath);
            // Only load case 1 is imported, and the package is stored under the name FEA.
            var config = new ImportConfigData(ImportResultsWindow.ImportType.Analysis) { m_lc = new List<int> { 1 }, m_target = "FEA" };

            ResultsPackage package;
            // The import creates document elements such as the load case, so it runs inside a
            // started transaction that is committed afterwards.
            using (var t = new Transaction(doc, "import"))
            {
                t.Start();
                using (var resCdb = new ResultsPackageCdb(doc, new List<Element> { beam, floor }, ResultsPackageTypes.Results, UnitsSystem.Metric, config))
                {
                    Assert.True(resCdb.IsValid);
                    Assert.True(resCdb.InitCdb(cdbPath, CoordinateSystemType.Internal));
                    package = resCdb.CreateResultsPackage();
                }
                t.Commit();
            }

            // the CDB's load case is now a Revit load case, and the package holds the beam's moments at both ends
            LoadCase lc = doc.Elements.OfType<LoadCase>().Single();
            Assert.Equal("Dead load", lc.Name);
            Assert.Same(package, Autodesk.Revit.DB.ResultsBuilder.Storage.ResultsAccess.CreateResultsAccess(doc).GetResultsPackage("FEA"));
            // The beam's force records sit at x = 0 and x = 2, its two ends in metres.
            Assert.Equal(new[] { 0.0, 2.0 }, package.GetValues(beam.Id, lc.Id, "ParameterPoints").Select(v => Math.Round(v, 6)));
            // kNm in the CDB, Nm in the package
            Assert.Equal(new[] { 10000.0, -5000.0 }, package.GetValues(beam.Id, lc.Id, "BendingMomentYAtEnd").Select(v => Math.Round(v, 6)));
            // one result point per node of the floor's quad, in metres in Revit's axes (the CDB's
            // gravity is +Z, so its y turns round)
            var points = package.GetSurfaceResults(floor.Id, lc.Id).Points;
            Assert.Equal("0,0,0;2,0,0;2,-3,0;0,-3,0", string.Join(";", points.Select(p => p.X + "," + p.Y + "," + p.Z)));
            Directory.Delete(Path.GetDirectoryName(doc.PathName), true);
            File.Delete(cdbPath);
        }

        [Fact]
        public void DesignResultsOfTheCdbAreImportedIntoAReinforcementPackage()
        {
            Document doc = BeamProject(out Element beam, out Element floor, out string cdbPath);
            // Design import of load case 1 into a reinforcement package named RFC.
            var config = new ImportConfigData(ImportResultsWindow.ImportType.Design) { m_lc = new List<int> { 1 }, m_target = "RFC" };

            ResultsPackage package;
            using (var t = new Transaction(doc, "import"))
            {
                t.Start();
                using (var resCdb = new ResultsPackageCdb(doc, new List<Element> { beam, floor }, ResultsPackageTypes.Reinforcement, UnitsSystem.Metric, config))
                {
                    Assert.True(resCdb.InitCdb(cdbPath, CoordinateSystemType.Internal));
                    package = resCdb.CreateResultsPackage();
                }
                t.Commit();
            }

            // the beam's longitudinal requirement (its section's layer 3) split over bottom and top,
            // the quad's nodal areas on the floor, a negative area read as none
            Assert.Equal(new[] { 2.0, 2.0 }, package.GetValues(beam.Id, null, "BottomCoverLongitudinal"));
            Assert.Equal(new[] { 2.0, 2.0, 2.0, 2.0 }, package.GetValues(floor.Id, null, "TopMajorAxisRebar"));
            Assert.Equal(new[] { 0.0, 0.0, 0.0, 0.0 }, package.GetValues(floor.Id, null, "BottomMajorAxisRebar"));
            Directory.Delete(Path.GetDirectoryName(doc.PathName), true);
            File.Delete(cdbPath);
        }

        [Fact]
        public void AFloorNodeWithoutDesignValuesKeepsTheOtherNodesValuesOnTheirPoints()
        {
            Document doc = BeamProject(out Element beam, out Element floor, out string cdbPath);
            using (var cdb = new FileCdb())
            {
                // Writing key 261 again replaces Model's design values, dropping record 0 and node
                // 2.
                Assert.Equal(CdbError.NONE, cdb.open(cdbPath));
                // node 2 has no design values; each other node carries its own number
                TestCdb.Put(cdb, 261, 1, new[] { 1, 3, 4 }.Select(n => new cs_quad_rfc { m_nr = n, m_aso = n }).ToArray());
            }
            var config = new ImportConfigData(ImportResultsWindow.ImportType.Design) { m_lc = new List<int> { 1 }, m_target = "RFC" };

            ResultsPackage package;
            using (var t = new Transaction(doc, "import"))
            {
                t.Start();
                // Only the floor is passed this time.
                using (var resCdb = new ResultsPackageCdb(doc, new List<Element> { floor }, ResultsPackageTypes.Reinforcement, UnitsSystem.Metric, config))
                {
                    Assert.True(resCdb.InitCdb(cdbPath, CoordinateSystemType.Internal));
                    package = resCdb.CreateResultsPackage();
                }
                t.Commit();
            }

            // nodes 1, 3 and 4 at (0, 0), (2, -3) and (0, -3)
            Assert.Equal(new[] { 0.0, 2.0, 0.0 }, package.GetValues(floor.Id, null, "PointBasedX").Select(v => Math.Round(v, 6)));
            Assert.Equal(new[] { 0.0, -3.0, -3.0 }, package.GetValues(floor.Id, null, "PointBasedY").Select(v => Math.Round(v, 6)));
            // The values follow the three remaining nodes in order, each still on its own point.
            Assert.Equal(new[] { 1.0, 3.0, 4.0 }, package.GetValues(floor.Id, null, "TopMajorAxisRebar"));
            Directory.Delete(Path.GetDirectoryName(doc.PathName), true);
            File.Delete(cdbPath);
        }
    }
}
