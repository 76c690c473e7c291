/*
 * Removes stored analysis data from a Revit document and supplies the list of purge choices shown
 * for it. GetCandidates builds a numbered, localized list of choices. Each private delete method
 * reads stored CDBaseEntity records through DBUtils.StorableDataHelper, deletes those whose KWH
 * equals one fixed value, and logs the count. The material and cross-section methods also delete
 * every stored mapping dictionary of their kind. All reads and deletes go through the document
 * given to the constructor.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
namespace BrareRio.Analysis
{
    public partial class AnalysisDataCleaner 
    { 
        /// <summary>
        /// Document that every read and delete works on. The constructor sets it and rejects null.
        /// </summary>
        private Document _doc; 
        public AnalysisDataCleaner(Document doc)
        {
            // A null document throws ArgumentNullException with parameter name "doc", so no
            // instance exists without a document.
            _doc = doc ?? throw new ArgumentNullException("doc", "Revit Document may not be null!");
        }
        /// <summary>
        /// Returns four (Number, Name) pairs in a fixed order. The numbers 1, 2, 4 and 8 are
        /// distinct powers of two, so any subset fits in one integer without overlap: for example,
        /// 1 and 4 combine to 5. Each name is looked up by resource key through
        /// LocalResources.Instance.
        /// </summary>
        public IEnumerable<(int Number, string Name)> GetCandidates()
        {
            List<(int, string)> candidates = new List<(int, string)>();

            candidates.Add((1, LocalResources.Instance.GetString("STR_PURGE_CDBASE_DATA_LIST") ));
            candidates.Add((2, LocalResources.Instance.GetString("STR_PURGE_DESIGNS_LIST") ));
            candidates.Add((4, LocalResources.Instance.GetString("STR_PURGE_ESPROPS_LIST") ));
            candidates.Add((8, LocalResources.Instance.GetString("STR_PURGE_PRJ_PARAM_LIST") ));

            return candidates;
        }
        private void DeleteMaterials()
        {
            // A null result from Read skips the whole CDBase pass, including its log line.
            List<CDBaseEntity> cdb_entities = DBUtils.StorableDataHelper<CDBaseEntity>.Read(_doc);
            if (cdb_entities != null)
            {
                int nof_removed_cdb_entities = 0;
                foreach (CDBaseEntity cdb_e in cdb_entities)
                {
                    // Only records with KWH equal to 1 are removed here. Records with 9 and 14 are
                    // left for DeleteCrossSections and DeleteActions.
                    if (cdb_e.KWH == 1)
                    {
                        // The counter grows only when Delete reports success. For example, three
                        // matching records with one failed delete log 2.
                        if (DBUtils.StorableDataHelper<CDBaseEntity>.Delete(_doc, cdb_e))
                        {
                            nof_removed_cdb_entities++;
                        }
                    }
                }
                Application.Instance.logMessage((string.Format("Removed {0} CDBase entries from Revit Document.", nof_removed_cdb_entities)));
            }
            List<MappedBrarerioMaterialDictionary> map_entities = DBUtils.StorableDataHelper<MappedBrarerioMaterialDictionary>.Read(_doc);
            if (map_entities != null)
            {
                foreach (MappedBrarerioMaterialDictionary smd in map_entities)
                {
                    // Every mapping dictionary is deleted whatever its content, and the return
                    // value of Delete is not checked.
                    DBUtils.StorableDataHelper<MappedBrarerioMaterialDictionary>.Delete(_doc, smd);
                }
                // The logged figure is the number of entries read, not a count of confirmed
                // deletes.
                Application.Instance.logMessage((string.Format("Removed {0} Material Mapping entries from Revit Document.", map_entities.Count)));
            }
        }
        /// <summary>
        /// Follows the same steps as DeleteMaterials, but matches KWH 9 and clears the section
        /// mapping dictionaries instead of the material ones.
        /// </summary>
        private void DeleteCrossSections()
        {
            List<CDBaseEntity> cdb_entities = DBUtils.StorableDataHelper<CDBaseEntity>.Read(_doc);
            if (cdb_entities != null)
            {
                int nof_removed_cdb_entities = 0;
                foreach (CDBaseEntity cdb_e in cdb_entities)
                {
                    if (cdb_e.KWH == 9)
                    {
                        if (DBUtils.StorableDataHelper<CDBaseEntity>.Delete(_doc, cdb_e))
                        {
                            nof_removed_cdb_entities++;
                        }
                    }
                }
                Application.Instance.logMessage((string.Format("Removed {0} CDBase entries from Revit Document.", nof_removed_cdb_entities)));
            }
            List<MappedBrarerioSectionDictionary> map_entities = DBUtils.StorableDataHelper<MappedBrarerioSectionDictionary>.Read(_doc);
            if (map_entities != null)
            {
                foreach (MappedBrarerioSectionDictionary smd in map_entities)
                {
                    DBUtils.StorableDataHelper<MappedBrarerioSectionDictionary>.Delete(_doc, smd);
                }
                Application.Instance.logMessage((string.Format("Removed {0} Section Mapping entries from Revit Document.", map_entities.Count)));
            }
        }
        /// <summary>
        /// Runs only the CDBase pass, matching KWH 14. No mapping data is read or deleted here.
        /// </summary>
        private void DeleteActions()
        {
            List<CDBaseEntity> cdb_entities = DBUtils.StorableDataHelper<CDBaseEntity>.Read(_doc);
            if (cdb_entities != null)
            {
                int nof_removed_cdb_entities = 0;
                foreach (CDBaseEntity cdb_e in cdb_entities)
                {
                    if (cdb_e.KWH == 14)
                    {
                        if (DBUtils.StorableDataHelper<CDBaseEntity>.Delete(_doc, cdb_e))
                        {
                            nof_removed_cdb_entities++;
                        }
                    }
                }
                Application.Instance.logMessage((string.Format("Removed {0} CDBase entries from Revit Document.", nof_removed_cdb_entities)));
            }
        }
    }
}
