// Writes the slab design's reinforcement parameters into the database (missing from the repo): written
// from its caller SlabDesignDatWriter.UpdateCdb, over the CDB record helper of the stand-in native code.
using System;
using System.Collections.Generic;

namespace BrareRio.Analysis.Data
{
    /// <summary>
    /// One record per area at (FeaKeys.AreaReinforcementParameters, area number): the 16 values of
    /// AreaReinforcementParameters as doubles, offsets, diameters, crack widths, minimum
    /// reinforcement, each in the order upper main, upper secondary, lower secondary, lower main.
    /// </summary>
    public static class SlabDesignHelper
    {
        public static void UpdateReinforcementParameters(int cdbIndex, IEnumerable<AreaReinforcementParameters> parameters)
        {
            foreach (AreaReinforcementParameters p in parameters)
            {
                double[] values =
                {
                    p.BoundaryOffsetUpperMain, p.BoundaryOffsetUpperSecondary, p.BoundaryOffsetLowerSecondary, p.BoundaryOffsetLowerMain,
                    p.BarDiameterUpperMain, p.BarDiameterUpperSecondary, p.BarDiameterLowerSecondary, p.BarDiameterLowerMain,
                    p.CrackWidthUpperMain, p.CrackWidthUpperSecondary, p.CrackWidthLowerSecondary, p.CrackWidthLowerMain,
                    p.MinimumReinforcementUpperMain, p.MinimumReinforcementUpperSecondary, p.MinimumReinforcementLowerSecondary, p.MinimumReinforcementLowerMain,
                };
                byte[] record = new byte[values.Length * sizeof(double)];
                Buffer.BlockCopy(values, 0, record, 0, record.Length);
                elbenor.fea.CdbRecords.PutAll(cdbIndex, elbenor.fea.FeaKeys.AreaReinforcementParameters, p.IdSelection, new[] { record });
            }
        }
    }
}
