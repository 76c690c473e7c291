/*
 * Writes materials, cross sections and prestressing data into a fresh CDB, through writer classes
 * or CdbRecords. Reads them back through dictionaries, readers and AnalysisModel, and checks that
 * each comes back as its own subclass with derived section values. Each writer is disposed before
 * the matching read, and ids that were never written read as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrareRio.Analysis;
using BrareRio.Analysis.Data;
using elbenor.fea;
using Xunit;

namespace BrareRio.Tests.Elbenor
{
    /// <summary>Materials, cross sections and prestressing systems of a CDB.</summary>
    public class ResourceTests
    {
        [Fact]
        public void MaterialsAreWrittenToTheCdbAndReadBackAsTheirKind()
        {
            using (var cdb = new CdbFixture())
            {
                using (var materials = new CdbMaterialInterface(cdb.Index))
                {
                    // Concrete is given only its strength, and E and ftm come back derived from
                    // it.
                    materials.createConcrete(5, 30.0);
                    // Steel is given no E, yet it reads back as 210000.
                    materials.createSteel(6, CdbMaterialInterface.SteelType.StructuralSteel, 235.0, 360.0);
                }

                MaterialDictionary all = MaterialDictionary.CreateFromCdb(cdb.Index);
                // Keys come back in the order 5, 6.
                Assert.Equal(new[] { 5, 6 }, all.Keys);
                var concrete = Assert.IsType<MaterialConcrete>(all[5]);
                Assert.Equal(32837.0, concrete.E, 0);
                Assert.Equal(2.90, concrete.ftm, 2);
                Assert.Equal(210000.0, Assert.IsType<MaterialSteel>(all[6]).E);
                // An id never written reads as null rather than throwing.
                using (var reader = new BrareRio.Analysis.Data.MaterialReader(cdb.Index))
                    Assert.Null(reader.ReadMaterial(7));
            }
        }

        [Fact]
        public void PrestressingSystemsAndTendonsAreRead()
        {
            using (var cdb = new CdbFixture())
            {
                // The system is stored under its id 2 and the tendon under 1. The tendon's points
                // go under the tendon id, and the tendon refers to the system by
                // prestressing_system_id.
                CdbRecords.WriteRows(cdb.Index, FeaKeys.PrestressingSystem, 2, new[] { new PrestressingSystemRecord { id = 2, material = 8, wires = 7, area = 1050.0, Designation = "7x150" } });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.Tendon, 1, new[] { new TendonRecord { id = 1, prestressing_system_id = 2, Name = "T1" } });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.TendonPoints, 1, new[] { new TendonPointRecord { s = 0.0 }, new TendonPointRecord { s = 12.0, v = -0.3, x = 12.0 } });

                using (var reader = new PrestressingSystemReader(cdb.Index))
                {
                    PrestressingSystem system = reader.ReadSystem(2);
                    Assert.Equal("7x150", system.Designation);
                    Assert.Equal(8, system.SteelMaterialNumber);
                    // The system's area is read through its Tendon part.
                    Assert.Equal(1050.0, system.Tendon.Area);
                    Assert.Null(reader.ReadSystem(3));
                }
                using (var model = new AnalysisModel(cdb.Index))
                {
                    var tendon = Assert.Single(model.Data.GetTendonsGeometry());
                    Assert.Equal(2, tendon.PrestressingSystemId);
                    Assert.Equal(new[] { 0.0, 12.0 }, tendon.DefinitionPoints.Select(p => p.S));
                    Assert.Equal(-0.3, tendon.DefinitionPoints[1].V);
                }
            }
        }
        [Fact]
        public void CrossSectionsAreWrittenWithTheirSectionValuesAndReadBackAsTheirKind()
        {
            using (var cdb = new CdbFixture())
            {
                using (var materials = new CdbMaterialInterface(cdb.Index))
                    materials.createConcrete(1, 30.0);

                using (var writer = new BrareRio.Analysis.Data.CrossSectionWriter(cdb.Index))
                {
                    // The call returns true when the section was written. Material 1 supplies the
                    // E reported in the section values.
                    Assert.True(writer.CreateSectionCdb(1, new CrossSectionRectangularBeam { IdMaterial = 1, Width = 0.3, Height = 0.5, Designation = "R30/50" }));
                    Assert.True(writer.CreateSectionCdb(2, new CrossSectionCircular { IdMaterial = 1, OuterDiameter = 0.4 }));
                    var hollow = new CrossSectionPolygonal { IdMaterial = 1 };
                    hollow.AddBoundary(new CrossSectionBoundaryLoop(Square(1.0), CrossSectionBoundaryLoop.LoopType.Boundary));
                    hollow.AddBoundary(new CrossSectionBoundaryLoop(Square(0.5), CrossSectionBoundaryLoop.LoopType.Hole));
                    Assert.True(writer.CreateSectionCdb(3, hollow));

                    // A polygonal section without boundaries is refused, returning false and
                    // leaving exactly one error message.
                    Assert.False(writer.CreateSectionCdb(4, new CrossSectionPolygonal { IdMaterial = 1 }));
                    Assert.Single(writer.GetErrorMessages());
                }

                CrossSectionDictionary sections = CrossSectionDictionary.CreateFromCdb(cdb.Index);
                Assert.Equal(new[] { 1, 2, 3 }, sections.Keys);
                CrossSectionPhysics rect = sections[1].Physics;
                // For a 0.3 × 0.5 rectangle: A = 0.15, Iy = b·h³/12 = 0.3 × 0.125 / 12, and Iz =
                // h·b³/12 = 0.5 × 0.027 / 12.
                Assert.Equal(0.15, rect.A, 12);
                Assert.Equal(0.3 * 0.125 / 12, rect.Iy, 12);
                Assert.Equal(0.5 * 0.027 / 12, rect.Iz, 12);
                Assert.Equal(32837.0, rect.E, 0);
                // A circle of diameter 0.4 gives A = π × 0.2² = π × 0.04.
                Assert.Equal(Math.PI * 0.04, sections[2].Physics.A, 12);
                Assert.Equal(0.3, Assert.IsType<CrossSectionRectangularBeam>(sections[1]).Width);
                Assert.Equal(0.4, Assert.IsType<CrossSectionCircular>(sections[2]).OuterDiameter);
                Assert.Equal(2, Assert.IsType<CrossSectionPolygonal>(sections[3]).GetBoundaries().Count);
                // The hole is subtracted: A = 1² − 0.5² = 0.75 and Iy = (1⁴ − 0.5⁴)/12 = (1 −
                // 0.0625)/12.
                Assert.Equal(0.75, sections[3].Physics.A, 12);
                Assert.Equal((1.0 - 0.0625) / 12, sections[3].Physics.Iy, 12);

                // Once section 1 is deleted, only 2 and 3 are listed and section 1 reads as null.
                using (var writer = new BrareRio.Analysis.Data.CrossSectionWriter(cdb.Index))
                    writer.DeleteSectionCdb(1);
                using (var reader = new BrareRio.Analysis.Data.CrossSectionReader(cdb.Index))
                {
                    Assert.Equal(new List<int> { 2, 3 }, reader.GetSectionIds());
                    Assert.Null(reader.ReadSection(1));
                }
            }
        }

        [Fact]
        public void ProfileIdentifyRecognisesRectanglesAndCirclesOnly()
        {
            using (var cdb = new CdbFixture())
            using (var writer = new BrareRio.Analysis.Data.CrossSectionWriter(cdb.Index))
            {
                // Four points spanning 1 to 1.3 in the first coordinate give RECT, with ExtendY
                // 1.3 − 1 = 0.3 and OffsetY at the midpoint, 1.15.
                var rect = writer.ProfileIdentify("", new List<CrossSectionPolygonPoint> { new CrossSectionPolygonPoint(1, 0), new CrossSectionPolygonPoint(1.3, 0), new CrossSectionPolygonPoint(1.3, 0.5), new CrossSectionPolygonPoint(1, 0.5) });
                Assert.Equal("RECT", rect.Identifier);
                Assert.Equal(0.3, rect.ExtendY, 12);
                Assert.Equal(1.15, rect.OffsetY, 12);

                // Sixteen points on a circle of radius 0.2 give CIRC, with ExtendY equal to the
                // diameter 0.4.
                var circle = writer.ProfileIdentify("", Enumerable.Range(0, 16).Select(i => new CrossSectionPolygonPoint(0.2 * Math.Cos(i * Math.PI / 8), 0.2 * Math.Sin(i * Math.PI / 8))).ToList());
                Assert.Equal("CIRC", circle.Identifier);
                Assert.Equal(0.4, circle.ExtendY, 12);

                // A triangle matches neither shape, so it gets an empty identifier and
                // NotIdentified.
                var triangle = writer.ProfileIdentify("", new List<CrossSectionPolygonPoint> { new CrossSectionPolygonPoint(0, 0), new CrossSectionPolygonPoint(1, 0), new CrossSectionPolygonPoint(0, 1) });
                Assert.Equal("", triangle.Identifier);
                Assert.Equal(CrossSectionProfileIdentificationResult.ResultType.NotIdentified, triangle.Result);
            }
        }

        private static List<CrossSectionPolygonPoint> Square(double side)
        {
            // A square of the given side centred on the origin, with its corners listed
            // counter-clockwise.
            double h = side / 2;
            return new List<CrossSectionPolygonPoint> { new CrossSectionPolygonPoint(-h, -h), new CrossSectionPolygonPoint(h, -h), new CrossSectionPolygonPoint(h, h), new CrossSectionPolygonPoint(-h, h) };
        }
    }
}
