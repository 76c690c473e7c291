using Autodesk.Revit.DB;
using BrareRio.DB;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The analysis settings of a project, kept in its project dictionary: the working directory
    /// that overrides the default one, and the coordinate system results are read in.
    /// Written from its callers (009 project settings and calculation, 011 results import).
    /// </summary>
    public class FeaxProjectCommonSettings
    {
        private const string c_workingDirectoryOverride = Application.WorkingDirectoryOverrideKey;
        private const string c_coordinateSystemType = "BrareRio_FeaxProjectCommonSettings_CoordinateSystemType";

        public string BrarerioWorkingDirectoryOverride { get; set; } = string.Empty;

        /// <summary>True when a working directory overrides the default one.</summary>
        public bool IsBrarerioWorkingDirectoryOverride => !string.IsNullOrWhiteSpace(BrarerioWorkingDirectoryOverride);

        public CoordinateSystemType CoordinateSystemType { get; set; } = CoordinateSystemType.Internal;

        /// <summary>
        /// False when the project holds no settings yet; the defaults are kept then.
        /// </summary>
        public bool ReadFromDocument(Document doc)
        {
            var pda = new ProjectDictionaryAccess(doc);
            string directory;
            if (!pda.readFromDictionary(c_workingDirectoryOverride, out directory))
                return false;
            BrarerioWorkingDirectoryOverride = directory ?? string.Empty;
            int coordinateSystem;
            if (pda.readFromDictionary(c_coordinateSystemType, out coordinateSystem))
                CoordinateSystemType = (CoordinateSystemType)coordinateSystem;
            return true;
        }

        /// <summary>
        /// Writes inside the caller's transaction, or in one of its own when none is open.
        /// </summary>
        public void WriteToDocument(Document doc)
        {
            using (var t = doc.IsModifiable ? null : new Autodesk.Revit.DB.Transaction(doc, "Store Common Settings"))
            {
                t?.Start();
                var pda = new ProjectDictionaryAccess(doc);
                pda.writeToDictionary(c_workingDirectoryOverride, BrarerioWorkingDirectoryOverride ?? string.Empty);
                pda.writeToDictionary(c_coordinateSystemType, (int)CoordinateSystemType);
                t?.Commit();
            }
        }

        /// <summary>
        /// Writes the settings only when they differ from the stored ones; true when written.
        /// </summary>
        public bool WriteToDocumentConditionally(Document doc)
        {
            var stored = new FeaxProjectCommonSettings();
            if (stored.ReadFromDocument(doc) &&
                stored.BrarerioWorkingDirectoryOverride == (BrarerioWorkingDirectoryOverride ?? string.Empty) &&
                stored.CoordinateSystemType == CoordinateSystemType)
                return false;
            WriteToDocument(doc);
            return true;
        }
    }
}
