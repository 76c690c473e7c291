/*
 * Loads every cross section of a database into a dictionary keyed by id, reading all of them
 * through one CrossSectionReader that is disposed afterwards. A repeated id makes Add throw.
 */
using System.Collections.Generic;

namespace BrareRio.Analysis.Data
{
    /// <summary>The cross sections of a database by number.</summary>
    public class CrossSectionDictionary : Dictionary<int, CrossSection>
    {
        public static CrossSectionDictionary CreateFromCdb(int cdb_index)
        {
            var result = new CrossSectionDictionary();
            using (var reader = new CrossSectionReader(cdb_index))
            {
                foreach (int id in reader.GetSectionIds())
                    result.Add(id, reader.ReadSection(id));
            }
            return result;
        }
    }
}
