/*
 * Settings for one results import, kept as public fields so they can be serialized into the Revit
 * project's dictionary and read back. The defaults depend on the import type: Analysis and Design
 * each get their own code and a time-stamped target name. getConfigParameters loads the stored
 * settings, or falls back to fresh Analysis defaults when none are found.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using BrareRio.DBUtils;
using BrareRio.Revit.Reinforcement;

using DB = Autodesk.Revit.DB;

namespace BrareRio.Analysis.Import.Dialogs
{
    public class ImportConfigData
    {
        public int m_version;
        public bool m_create;
        public ImportResultsWindow.ImportType m_type;
        public string m_sourceName;
        public CdbSelectionManager.selectionType m_typeCdb;
        public List<int> m_lc;

        public ImportCode m_code;

        public string m_target = string.Empty;

        /// <summary>
        /// m_type must be set before DefaultSettingsData is called, because the defaults branch on
        /// it; m_version starts at 1.
        /// </summary>
        public ImportConfigData(ImportResultsWindow.ImportType type)
        {
            this.m_version = 1;
            this.m_type = type;
            this.DefaultSettingsData();
        }

        /// <summary>
        /// Resets to an empty load-case list, no source file, no selection type and creation
        /// enabled. Import types other than Analysis or Design keep their current m_code and
        /// m_target.
        /// </summary>
        public void DefaultSettingsData()
        {
            this.m_lc = new List<int>();

            this.m_sourceName = string.Empty;
            this.m_typeCdb = CdbSelectionManager.selectionType.NONE;

            this.m_create = true;

            if (this.m_type == ImportResultsWindow.ImportType.Analysis)
            {
                this.m_code = ImportCode.ElementResultsWithReactions;
                // The target name carries the local creation time, for example "BrareRio_FEA
                // (2024-03-05 9:07:41)", so each new default is distinct.
                this.m_target = "BrareRio_FEA (" + System.DateTime.Now.ToString("yyyy-MM-dd H:mm:ss") + ")";
            }
            else if (this.m_type == ImportResultsWindow.ImportType.Design)
            {
                this.m_code = ImportCode.Reinforcement;
                this.m_target = "BrareRio_Reinforcement (" + System.DateTime.Now.ToString("yyyy-MM-dd H:mm:ss") + ")";
            }
        }

        /// <summary>
        /// When nothing is stored under the key, configData stays null and Analysis defaults are
        /// returned, so callers always get an object.
        /// </summary>
        public static ImportConfigData getConfigParameters(Autodesk.Revit.DB.Document rvtDoc)
        {
            ImportConfigData configData = null;
            ProjectDictionaryAccess pda = new ProjectDictionaryAccess(rvtDoc);
            pda.deserializeFromDictionary("BrareRio_Results_Import_ImportConfigData", out configData);

            if (configData == null)
            {
                configData = new ImportConfigData(ImportResultsWindow.ImportType.Analysis);
            }

            return configData;
        }
    }
}
