/*
 * Builds a map from material number to material for one database index. A MaterialReader lists the
 * numbers and reads each material, and the reader is disposed at the end.
 */
using System.Collections.Generic;

namespace BrareRio.Analysis.Data
{
    /// <summary>The materials of a database by number.</summary>
    public class MaterialDictionary : Dictionary<int, Material>
    {
        public static MaterialDictionary CreateFromCdb(int cdb_index)
        {
            var result = new MaterialDictionary();
            using (var reader = new MaterialReader(cdb_index))
            {
                foreach (int nr in reader.GetMaterialNumbers())
                    result.Add(nr, reader.ReadMaterial(nr));
            }
            return result;
        }
    }
}
