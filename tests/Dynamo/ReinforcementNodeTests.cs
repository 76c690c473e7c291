/*
 * Fills a CDB through the DynamoCdb callback, then reads it through the Reinforcement node
 * methods. Design cases come back as rows of id, title and type name. Beam reinforcement is
 * filtered by the requested design cases and flattened into one row per record.
 */
using System.Collections.Generic;
using System.Linq;
using BrareRio.Analysis;
using elbenor.fea;
using Xunit;

namespace BrareRio.Tests.Dynamo
{
    public class ReinforcementNodeTests
    {
        [Fact]
        public void DesignCasesAndBeamReinforcementAreListedByDesignCase()
        {
            using (var cdb = new DynamoCdb(index =>
            {
                // The keys 100 and 200 differ from the case ids 1 and 2, and the rows read back
                // start with the id field, not the key.
                DynamoCdb.Rows(index, FeaKeys.DesignCase, 100, new DesignCaseRecord { id = 1, type = 6, Title = "ULS beams" });
                DynamoCdb.Rows(index, FeaKeys.DesignCase, 200, new DesignCaseRecord { id = 2, type = 6, Title = "SLS beams" });
                // Rows under key 1 belong to design case 1: a kind 1 beam row and a kind 2 column
                // row. The column row is expected to be left out.
                DynamoCdb.Rows(index, FeaKeys.Reinforcement, 1,
                    new ReinforcementRecord { kind = 1, id = 5, xi = 0.5, as0 = 4.5, as1 = 2.0, as2 = 0.5, as3 = 3.1, influence = 1, Guid = "beam-5" },
                    new ReinforcementRecord { kind = 2, id = 6, xi = 0.0, as0 = 9.0, Guid = "column-6" });
                // Key 2 holds a second beam-5 row for case 2, which must not appear because only
                // case 1 is requested.
                DynamoCdb.Rows(index, FeaKeys.Reinforcement, 2,
                    new ReinforcementRecord { kind = 1, id = 5, xi = 0.5, as0 = 1.0, Guid = "beam-5" });
            }))
            {
                Model model = ModelNodeTests.BehindLicenceCheck(cdb);

                List<List<object>> cases = Reinforcement.GetDesignCases(model);
                Assert.Equal(new object[] { 1, "ULS beams", "BeamConcrete" }, cases.First());
                Assert.Equal(2, cases.Count);

                // only the beams of the design cases asked for, in the node's row layout
                List<List<object>> beams = Reinforcement.GetBeamReinforcement(model, new List<int> { 1 });
                // The row layout is guid, design case, member id, xi, then as0 to as3, then
                // influence as a double, so 1 comes back as 1.0.
                Assert.Equal(new object[] { "beam-5", 1, 5, 0.5, 4.5, 2.0, 0.5, 3.1, 1.0 }, beams.Single());
            }
        }
    }
}
