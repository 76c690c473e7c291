/*
 * Tests the Dynamo Model and Export nodes on CDB files written through DynamoCdb. With the licence
 * refused, each node is expected to throw before producing output. The remaining tests reach the
 * Model methods through BehindLicenceCheck. They check how prestressing systems are grouped into
 * named lists and how area meshes come out as Dynamo points and quad index groups, including areas
 * that share one guid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Linq;
using BrareRio.Analysis;
using elbenor.fea;
using Xunit;

namespace BrareRio.Tests.Dynamo
{
    public class ModelNodeTests
    {
        /// <summary>
        /// A Model on the CDB for the work behind the licence check: the nodes make a Model only
        /// after the check in its constructor, which the licence stand-in always refuses, so the
        /// test takes the object the constructor would have made, as command tests call subExecute.
        /// </summary>
        internal static Model BehindLicenceCheck(DynamoCdb cdb)
        {
            // GetUninitializedObject runs no constructor and no field initializers, so every field
            // keeps its default. The path set here through reflection is the only value the
            // methods below get.
            var model = (Model)FormatterServices.GetUninitializedObject(typeof(Model));
            // FullName turns the CDB path into an absolute one.
            typeof(Model).GetProperty(nameof(Model.path)).SetValue(model, new FileInfo(cdb.Path).FullName);
            return model;
        }

        [Fact]
        public void NodesStopAtTheLicenceCheckWhichRefuses()
        {
            using (var cdb = new DynamoCdb(index => { }))
            {
                // Model.CreateByPath must throw exactly Exception, while the Export nodes need
                // only throw some exception whose message starts with the licence text.
                var model = Assert.Throws<Exception>(() => Model.CreateByPath(cdb.Path));
                Assert.Equal("Unable to acquire license!", model.Message);

                var forces = Assert.ThrowsAny<Exception>(() => BrareRio.Dynamo.Export.GetSupportForcesForEachLevel(cdb.Path, new List<int> { 1 }));
                Assert.StartsWith("Unable to acquire license", forces.Message);

                string xlsx = Path.Combine(Path.GetDirectoryName(cdb.Path), "results.xlsx");
                var excel = Assert.ThrowsAny<Exception>(() => BrareRio.Dynamo.Export.ResultsToExcel(cdb.Path, xlsx));
                Assert.StartsWith("Unable to acquire license", excel.Message);
                // The refusal comes before any output, so no workbook is created.
                Assert.False(File.Exists(xlsx));
            }
        }

        [Fact]
        public void ModelListsPrestressingSystemsAndTheMeshOfAnArea()
        {
            using (var cdb = new DynamoCdb(index =>
            {
                // The record's fields reappear in three groups. GeneralInformation holds id,
                // Designation and material (1, "Tendon 3x150", 7), and TendonProperties holds
                // area, wires, nominal_force and unintended_angle (150.0, 3, 200.0, 0.005).
                // DuctGeometryProperties holds eight values.
                DynamoCdb.Rows(index, FeaKeys.PrestressingSystem, 1, new PrestressingSystemRecord
                {
                    id = 1, material = 7, wires = 3, area = 150.0, nominal_force = 200.0, unintended_angle = 0.005,
                    anchor_slip = 6.0, distance_to_axis = 40.0, distance_to_edge = 50.0, friction_release = 0.1,
                    friction_stressing = 0.2, inner_diameter = 60.0, min_radius = 2.5, outer_diameter = 70.0, Designation = "Tendon 3x150"
                });
                // The member's guid "slab-1" is the lookup key for the mesh, and the area records
                // below are stored under the member's id 10 as their kwl.
                DynamoCdb.Rows(index, FeaKeys.StructuralMember, 10, new StructuralMemberRecord { id = 10, type = StructuralMemberRecord.Slab, Guid = "slab-1", Title = "Slab" });
                DynamoCdb.Rows(index, FeaKeys.AreaNodes, 10,
                    new AreaNodeRecord { node_id = 1, x = 0, y = 0, z = 0 }, new AreaNodeRecord { node_id = 2, x = 1, y = 0, z = 0 },
                    new AreaNodeRecord { node_id = 3, x = 1, y = 1, z = 0 }, new AreaNodeRecord { node_id = 4, x = 0, y = 1, z = 0 });
                // The quad refers to points by their position in the node list, 0 to 3, and not by
                // node_id, which runs from 1 to 4.
                DynamoCdb.Rows(index, FeaKeys.AreaQuads, 10, new AreaQuadRecord { n0 = 0, n1 = 1, n2 = 2, n3 = 3 });
            }))
            {
                Model model = BehindLicenceCheck(cdb);

                Dictionary<string, List<List<object>>> systems = model.GetPrestressingSystems();
                // The expected values are boxed, so each must match in type as well as value: 3 as
                // int, 150.0 as double.
                Assert.Equal(new object[] { 1, "Tendon 3x150", 7 }, systems["GeneralInformation"].Single());
                Assert.Equal(new object[] { 150.0, 3, 200.0, 0.005 }, systems["TendonProperties"].Single());
                Assert.Equal(8, systems["DuctGeometryProperties"].Single().Count);

                Dictionary<string, List<object>> mesh = model.GetMeshPointsIndices("slab-1");
                var points = mesh["Points"].Cast<Autodesk.DesignScript.Geometry.Point>().ToList();
                // Points come out in node order, so the X values follow the four nodes: 0, 1, 1,
                // 0.
                Assert.Equal(new[] { 0.0, 1.0, 1.0, 0.0 }, points.Select(p => p.X));
                var face = Assert.IsType<Autodesk.DesignScript.Geometry.IndexGroup>(Assert.Single(mesh["Indices"]));
                Assert.Equal(new uint[] { 0, 1, 2, 3 }, new[] { face.A, face.B, face.C, face.D });

                // an unknown guid still gives both outputs, empty
                Assert.Empty(model.GetMeshPointsIndices("no-such-guid")["Points"]);
            }
        }

        [Fact]
        public void TheMeshOfAreasSharingAGuidIndexesEachAreasOwnPoints()
        {
            // Two areas, 10 and 11, share guid slab-1. Each is a unit square shifted along x by
            // its id, with the same local quad 0..3.
            using (var cdb = new DynamoCdb(index =>
            {
                foreach (int id in new[] { 10, 11 })
                {
                    DynamoCdb.Rows(index, FeaKeys.StructuralMember, id, new StructuralMemberRecord { id = id, type = StructuralMemberRecord.Slab, Guid = "slab-1", Title = "Slab" });
                    DynamoCdb.Rows(index, FeaKeys.AreaNodes, id,
                        new AreaNodeRecord { node_id = 1, x = id, y = 0, z = 0 }, new AreaNodeRecord { node_id = 2, x = id + 1, y = 0, z = 0 },
                        new AreaNodeRecord { node_id = 3, x = id + 1, y = 1, z = 0 }, new AreaNodeRecord { node_id = 4, x = id, y = 1, z = 0 });
                    DynamoCdb.Rows(index, FeaKeys.AreaQuads, id, new AreaQuadRecord { n0 = 0, n1 = 1, n2 = 2, n3 = 3 });
                }
            }))
            {
                Dictionary<string, List<object>> mesh = BehindLicenceCheck(cdb).GetMeshPointsIndices("slab-1");

                // The points of both areas are listed together: 4 + 4 = 8.
                Assert.Equal(8, mesh["Points"].Count);
                // the second area's face refers to the second area's points, 4..7
                var faces = mesh["Indices"].Cast<Autodesk.DesignScript.Geometry.IndexGroup>().ToList();
                // Each area's quad indices are shifted by the number of points listed before it,
                // so the second quad's 0..3 becomes 4..7.
                Assert.Equal(new uint[] { 0, 1, 2, 3, 4, 5, 6, 7 }, faces.SelectMany(f => new[] { f.A, f.B, f.C, f.D }));
            }
        }
    }
}
