/*
 * Writes load cases, support forces, members, member forces, reinforcement and area forces into a
 * fresh CdbFixture, then opens the same index with AnalysisModel and checks what Result and Data
 * return. Positions are read after SetTransformation, which turns and moves them. In each test the
 * model is disposed before the fixture, so the CDB is closed only after reading.
 */
using System.Collections.Generic;
using System.Linq;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.Data.Info;
using elbenor.fea;
using Xunit;

namespace BrareRio.Tests.Elbenor
{
    public class AnalysisResultsTests
    {
        /// <summary>
        /// Codes written into the support rows: kind 1 for a point and 2 for a line, and evaluation
        /// 1, 4 or 8. Point and Nodal share the value 1.
        /// </summary>
        private const int Point = 1, Line = 2, Nodal = 1, Distributed = 4, Averaged = 8;

        [Fact]
        public void ResultsAreReadBackFromTheCdbInTheSetTransformation()
        {
            using (var cdb = new CdbFixture())
            {
                // Neither case is given parts, and both come back as Standard. Case 2 has a
                // dead-load factor of 0.
                cdb.LoadCase(1, "Dead load", 1.0);
                cdb.LoadCase(2, "Live load", 0.0);
                // Both rows go under load case 1, and the line row carries xi 0.25 as its last
                // argument.
                cdb.SupportForces(1,
                    CdbFixture.Support(Point, Nodal, "guid-A", 1, 2, 3, -100.0),
                    CdbFixture.Support(Line, Distributed, "guid-B", 0, 0, 0, -20.0, 0.25));

                using (var model = new AnalysisModel(cdb.Index))
                {
                    // The three arrays are the images of X, Y and Z, and the fourth is the shift.
                    // For (1, 2, 3): 1·(0,1,0) + 2·(-1,0,0) + 3·(0,0,1) + (10,0,0) = (8, 1, 3).
                    model.SetTransformation(new double[] { 0, 1, 0 }, new double[] { -1, 0, 0 }, new double[] { 0, 0, 1 }, new double[] { 10, 0, 0 });

                    // Sorted by id so that the list can be indexed below.
                    var lcs = model.Result.GetLoadCases().OrderBy(lc => lc.Id).ToList();
                    Assert.Equal(new[] { "Dead load", "Live load" }, lcs.Select(lc => lc.Name));
                    Assert.Equal(1.0, lcs[0].FactorDeadLoad);
                    Assert.All(lcs, lc => Assert.Equal(LoadCase.TypeEnum.Standard, lc.Type));

                    // Asking for cases 1 and 2 returns only the two rows stored under case 1,
                    // because case 2 has none.
                    SupportForceCollection forces = model.Result.GetSupportForces(new[] { 1, 2 }, ForceType.ALL);
                    Assert.Equal(2, forces.Count);
                    // The rows come back in the order written, each as its own subclass.
                    var point = Assert.IsType<SupportPointForces>(forces[0]);
                    Assert.Equal("guid-A", point.Guid);
                    Assert.Equal(1, point.LoadCaseId);
                    Assert.Equal(-100.0, point.PZ);
                    // (1, 2, 3) turned by 90 degrees about Z and moved by (10, 0, 0)
                    Assert.Equal(8.0, point.Position.X, 9);
                    Assert.Equal(1.0, point.Position.Y, 9);
                    Assert.Equal(3.0, point.Position.Z, 9);
                    Assert.Equal(0.25, Assert.IsType<SupportLineForces>(forces[1]).xi);
                }
            }
        }

        [Fact]
        public void CombinationIsTheFactoredSumOfItsLoadCasesPerSupport()
        {
            using (var cdb = new CdbFixture())
            {
                cdb.LoadCase(1, "G", 1.0);
                cdb.LoadCase(2, "Q", 0.0);
                // Case 3 has no rows of its own. Its parts are case 1 with factor 1.35 and case 2
                // with factor 1.5.
                cdb.LoadCase(3, "1.35 G + 1.5 Q", 0.0, (1, 1.35), (2, 1.5));
                cdb.SupportForces(1, CdbFixture.Support(Point, Nodal, "A", 0, 0, 0, -100.0));
                cdb.SupportForces(2,
                    CdbFixture.Support(Point, Nodal, "A", 0, 0, 0, -50.0),
                    CdbFixture.Support(Point, Nodal, "B", 5, 0, 0, -10.0));

                using (var model = new AnalysisModel(cdb.Index))
                {
                    Assert.Equal(LoadCase.TypeEnum.Combination, model.Result.GetLoadCases().Single(lc => lc.Id == 3).Type);

                    // Keyed by guid: the results for combination 3 are built per support from its
                    // parts' rows.
                    var forces = model.Result.GetSupportForces(new[] { 3 }, ForceType.ALL).ToDictionary(f => f.Guid);
                    Assert.Equal(2, forces.Count);
                    // For A: -100 × 1.35 + -50 × 1.5 = -135 - 75 = -210.
                    Assert.Equal(-100.0 * 1.35 - 50.0 * 1.5, forces["A"].PZ, 9);
                    // B has a row only in case 2, so it gets -10 × 1.5 = -15, and its absence from
                    // case 1 adds nothing.
                    Assert.Equal(-15.0, forces["B"].PZ, 9);
                    // The summed rows carry the combination's id, not a part's id.
                    Assert.Equal(3, forces["A"].LoadCaseId);
                }
            }
        }

        [Fact]
        public void ForceTypeSelectsTheEvaluationAndTheWholeSetUnderEachOfItsNames()
        {
            using (var cdb = new CdbFixture())
            {
                cdb.LoadCase(1, "G", 1.0);
                // Guid B appears twice with the same xi, once per evaluation, so only the
                // evaluation can tell them apart.
                cdb.SupportForces(1,
                    CdbFixture.Support(Point, Nodal, "A", 0, 0, 0, -1.0),
                    CdbFixture.Support(Line, Distributed, "B", 0, 0, 0, -2.0, 0.5),
                    CdbFixture.Support(Line, Averaged, "B", 0, 0, 0, -3.0, 0.5));

                using (var model = new AnalysisModel(cdb.Index))
                {
                    // Only the line row with evaluation 4 (pz -2) is kept.
                    var distributed = model.Result.GetSupportForces(new[] { 1 }, ForceType.SupportLineForcesDistributed);
                    Assert.Equal(-2.0, Assert.Single(distributed).PZ);
                    // A load case without rows gives an empty collection rather than an exception.
                    Assert.Empty(model.Result.GetSupportForces(new[] { 2 }, ForceType.ALL));
                    // Each of these five values returns all three rows, including both evaluations
                    // of B.
                    foreach (var all in new[] { ForceType.ALL, ForceType.N, ForceType.Global, ForceType.Reaction, ForceType.INTERNAL })
                        Assert.Equal(3, model.Result.GetSupportForces(new[] { 1 }, all).Count);
                }
            }
        }

        [Fact]
        public void StructuralMembersAreReadAsTheirKindWithTheAreaMesh()
        {
            using (var cdb = new CdbFixture())
            {
                // Members are keyed by their own id. The column carries its section and end nodes;
                // the slab carries its thickness and title.
                CdbRecords.WriteRows(cdb.Index, FeaKeys.StructuralMember, 4, new[] { new StructuralMemberRecord { id = 4, type = StructuralMemberRecord.Column, section_id = 2, start_node = 10, end_node = 11, Guid = "column-4" } });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.StructuralMember, 9, new[] { new StructuralMemberRecord { id = 9, type = StructuralMemberRecord.Slab, thickness = 0.25, Guid = "slab-9", Title = "Floor" } });
                // The mesh is stored under the slab id 9: four nodes on the unit square, and one
                // quad whose n0 to n3 are indexes into this node list.
                CdbRecords.WriteRows(cdb.Index, FeaKeys.AreaNodes, 9, new[]
                {
                    new AreaNodeRecord { node_id = 101, x = 0, y = 0 }, new AreaNodeRecord { node_id = 102, x = 1, y = 0 },
                    new AreaNodeRecord { node_id = 103, x = 1, y = 1 }, new AreaNodeRecord { node_id = 104, x = 0, y = 1 },
                });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.AreaQuads, 9, new[] { new AreaQuadRecord { n0 = 0, n1 = 1, n2 = 2, n3 = 3 } });

                using (var model = new AnalysisModel(cdb.Index))
                {
                    // Both kinds are listed together, column 4 then slab 9, while the per-kind
                    // lists hold only their own kind.
                    Assert.Equal(new[] { "column-4", "slab-9" }, model.Data.GetStructuralMemberInfos().Select(m => m.Guid));
                    StructuralColumn column = Assert.Single(model.Data.GetColumnInfos());
                    Assert.Equal(2, column.sectionId);
                    // EndNode is reached through StructuralLine, hence the cast.
                    Assert.Equal(11, ((StructuralLine)column).EndNode);
                    Assert.Empty(model.Data.GetBeamInfos());

                    StructuralArea slab = Assert.IsType<StructuralSlab>(Assert.Single(model.Data.GetStructuralAreaInfos()));
                    Assert.Equal("Floor", slab.Title);
                    Assert.Equal(0.25, slab.Thickness);
                    Assert.Equal(new[] { 101, 102, 103, 104 }, slab.NodeIds);
                    // The quad's third index is 2, which picks point (1, 1), so Y is 1.0.
                    Assert.Equal(1.0, slab.Points[Assert.Single(slab.Indices)[2]].Y);
                }
            }
        }

        [Fact]
        public void MemberForcesAreReadPerKindLocationAndGuid()
        {
            using (var cdb = new CdbFixture())
            {
                cdb.LoadCase(1, "G", 1.0);
                // Beam 11 gets rows at xi 0, 0.25, 0.5 and 1, with n = -10 × xi, that is 0, -2.5,
                // -5 and -10.
                var rows = new[] { 0.0, 0.25, 0.5, 1.0 }
                    .Select(xi => new MemberForceRecord { kind = 1, structural_id = 11, xi = xi, n = -10.0 * xi, Guid = "beam-11" })
                    .Concat(new[]
                    {
                        new MemberForceRecord { kind = 2, structural_id = 21, xi = 0.0, n = -300.0, Guid = "column-21" },
                        new MemberForceRecord { kind = 2, structural_id = 22, xi = 0.0, n = -200.0, Guid = "column-22" },
                        new MemberForceRecord { kind = 3, structural_id = 31, xi = 0.5, n = -900.0, Guid = "wall-31" },
                    }).ToArray();
                CdbRecords.WriteRows(cdb.Index, FeaKeys.MemberForces, 1, rows);

                using (var model = new AnalysisModel(cdb.Index))
                {
                    // StartMiddleEnd keeps xi 0, 0.5 and 1 and drops 0.25, so beams[1] is the
                    // middle row with n -5.
                    BeamResultCollection beams = model.Result.GetBeamResults(new[] { 1 }, Locations.StartMiddleEnd);
                    Assert.Equal(new[] { 0.0, 0.5, 1.0 }, beams.Select(b => b.Xi));
                    Assert.Equal(-5.0, beams[1].N);
                    // Global keeps all four beam rows.
                    Assert.Equal(4, model.Result.GetBeamResults(new[] { 1 }, Locations.Global).Count);

                    // The guid list narrows the two kind 2 rows to column-22.
                    ColumnResultCollection columns = model.Result.GetColumnResults(new[] { 1 }, new List<string> { "column-22" }, Locations.StartEnd);
                    Assert.Equal(22, Assert.Single(columns).StructuralId);
                    // Only the kind 3 row, wall-31, comes back as a wall resultant.
                    Assert.Equal(-900.0, Assert.Single(model.Result.GetWallResultants(new[] { 1 }, Locations.ALL)).N);
                }
            }
        }
        [Fact]
        public void RequiredReinforcementIsReadPerDesignCaseAndKind()
        {
            using (var cdb = new CdbFixture())
            {
                // Design case 1 is stored under key 101, while reinforcement rows are keyed by
                // design case id, as 1 and 2 below.
                CdbRecords.WriteRows(cdb.Index, FeaKeys.DesignCase, 101, new[] { new DesignCaseRecord { id = 1, type = (int)DesignCase.DesignType.Shell_Basic_Reinforcement, Title = "ULS" } });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.Reinforcement, 1, new[]
                {
                    new ReinforcementRecord { kind = 4, id = 7, node_id = 70, x = 1, as0 = 5.65, as2 = 3.35, Guid = "slab-7" },
                    new ReinforcementRecord { kind = 1, id = 8, xi = 0.5, as0 = 12.0, as3 = 4.0, Guid = "beam-8" },
                });
                // Case 2 is never requested, so slab-9 must not show up.
                CdbRecords.WriteRows(cdb.Index, FeaKeys.Reinforcement, 2, new[] { new ReinforcementRecord { kind = 4, id = 9, as0 = 1.0, Guid = "slab-9" } });

                using (var model = new AnalysisModel(cdb.Index))
                {
                    DesignCase dc = Assert.Single(model.Result.GetDesignCases());
                    Assert.Equal(DesignCase.DesignType.Shell_Basic_Reinforcement, dc.Type);

                    // Only the kind 4 row of case 1 is area reinforcement. Its as0 is read as the
                    // upper and its as2 as the lower longitudinal area.
                    AreaReinforcement area = Assert.Single(model.Result.GetAreaReinforcement(new List<int> { dc.Id }));
                    Assert.Equal("slab-7", area.Guid);
                    Assert.Equal(70, area.NodeId);
                    Assert.Equal(5.65, area.LongitudinalUpperASO);
                    Assert.Equal(3.35, area.LongitudinalLowerASU);
                    // The kind 1 row is read as beam reinforcement: as0 is the lower longitudinal
                    // area and as3 the stirrup area. DesignCase is the key it was read under.
                    BeamReinforcement beam = Assert.Single(model.Result.GetBeamReinforcement(new List<int> { 1 }));
                    Assert.Equal(12.0, beam.LongitudinalLowerAs);
                    Assert.Equal(4.0, beam.TransverseStirrupAsw);
                    Assert.Equal(1, beam.DesignCase);
                }
            }
        }
        [Fact]
        public void AreaForcesAreReadAtTheNodesInTheSetTransformation()
        {
            using (var cdb = new CdbFixture())
            {
                cdb.LoadCase(1, "G", 1.0);
                // The row gives the node's x = 2 and a local x direction lx = 1 along with its
                // force values.
                CdbRecords.WriteRows(cdb.Index, FeaKeys.AreaForces, 1, new[]
                {
                    new AreaForceRecord { kind = 1, node_id = 101, x = 2, lx = 1, zz = 1, mxx = 12.5, nxy = -3.0, vy = 4.0, Guid = "slab-9" },
                });

                using (var model = new AnalysisModel(cdb.Index))
                {
                    // Point (2, 0, 0) maps to 2·(0,1,0) + (0,0,5) = (0, 2, 5). The direction (1,
                    // 0, 0) maps to (0, 1, 0) with no shift.
                    model.SetTransformation(new double[] { 0, 1, 0 }, new double[] { -1, 0, 0 }, new double[] { 0, 0, 1 }, new double[] { 0, 0, 5 });
                    AreaResults area = Assert.Single(model.Result.GetAreaResults(new[] { 1 }, AreaResultType.Shell));
                    Assert.Equal(101, area.NodeId);
                    Assert.Equal(12.5, area.MXX);
                    Assert.Equal(-3.0, area.NXY);
                    Assert.Equal(5.0, area.Position.Z, 9);
                    Assert.Equal(2.0, area.Position.Y, 9);
                    // local x (1, 0, 0) turned with the model, not moved
                    Assert.Equal(1.0, area.localX.Y, 9);
                    Assert.Equal(0.0, area.localX.Z, 9);
                }
            }
        }
    }
}
