using fea = elbenor.fea;

namespace BrareRio.Analysis.Data
{
    /// <summary>Helpers over the prestressing systems a database keeps (kwh 4, kwl = system number).</summary>
    public static class PrestressingSystemHelper
    {
        /// <summary>
        /// Clears the steel material number of the system stored under number (a system copied from
        /// another database names that database's material); false when there is none.
        /// </summary>
        public static bool ResetSteelMaterialNumber(int cdb_index, int number)
        {
            fea.PrestressingSystemRecord[] rows = fea.CdbRecords.ReadRows<fea.PrestressingSystemRecord>(cdb_index, fea.FeaKeys.PrestressingSystem, number);
            if (rows.Length == 0)
                return false;
            rows[0].material = 0;
            fea.CdbRecords.WriteRows(cdb_index, fea.FeaKeys.PrestressingSystem, number, rows);
            return true;
        }
    }
}
