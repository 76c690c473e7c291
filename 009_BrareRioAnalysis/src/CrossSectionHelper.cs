using System.Collections.Generic;
using fea = elbenor.fea;

namespace BrareRio.Analysis.Data
{
    /// <summary>Helpers over the cross sections a database keeps (kwh 9, kwl = section number).</summary>
    public static class CrossSectionHelper
    {
        public enum SectionType
        {
            None,
            Geometric,
            Raw,
            Interpolated
        }

        /// <summary>
        /// How the section stored under id is defined: None when there is none, Raw when it holds
        /// only its values (kind 0, a polygon, without outline points), else Geometric.
        /// </summary>
        public static unsafe SectionType GetSectionType(int cdb_index, int id)
        {
            fea.CrossSectionReader reader = default(fea.CrossSectionReader);
            fea.CrossSectionReader.Create(&reader, cdb_index);
            fea.CrossSectionRecord record;
            if (!fea.CrossSectionReader.Read(&reader, id, out record))
                return SectionType.None;
            if (record.kind == 0 && fea.CrossSectionReader.ReadOutline(&reader, id).Length == 0)
                return SectionType.Raw;
            return SectionType.Geometric;
        }

        /// <summary>
        /// Sets the material, reinforcement material and shear reinforcement material numbers of
        /// the section stored under id; false when there is none.
        /// </summary>
        public static bool ModifyMaterialNumbers(int cdb_index, int id, int id_material, int id_reinforcement_material, int id_shear_reinforcement_material)
        {
            fea.CrossSectionRecord[] rows = fea.CdbRecords.ReadRows<fea.CrossSectionRecord>(cdb_index, fea.FeaKeys.CrossSection, id);
            if (rows.Length == 0)
                return false;
            rows[0].id_material = id_material;
            rows[0].id_reinforcement_material = id_reinforcement_material;
            rows[0].id_shear_reinforcement_material = id_shear_reinforcement_material;
            fea.CdbRecords.WriteRows(cdb_index, fea.FeaKeys.CrossSection, id, rows);
            return true;
        }

        /// <summary>
        /// Deletes the cross sections the given program defined (their OriginatingSystem), but those
        /// whose numbers are in keep (may be null); returns how many were deleted.
        /// </summary>
        public static int DeleteSectionsDefinedBySystem(int cdb_index, string system, IList<int> keep)
        {
            int deleted = 0;
            foreach (int id in fea.CdbRecords.Keys(cdb_index, fea.FeaKeys.CrossSection))
            {
                if (keep != null && keep.Contains(id))
                    continue;
                fea.CrossSectionRecord[] rows = fea.CdbRecords.ReadRows<fea.CrossSectionRecord>(cdb_index, fea.FeaKeys.CrossSection, id);
                if (rows.Length == 0 || rows[0].OriginatingSystem != system)
                    continue;
                fea.CdbRecords.Delete(cdb_index, fea.FeaKeys.CrossSection, id);
                fea.CdbRecords.Delete(cdb_index, fea.FeaKeys.CrossSectionLoops, id);
                deleted++;
            }
            return deleted;
        }
    }
}
