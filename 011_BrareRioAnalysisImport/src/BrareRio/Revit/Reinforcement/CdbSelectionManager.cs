using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Reinforcement
{
    /// <summary>
    /// The CDB databases a results import can read for a document: the one of its main system
    /// (next to the system file, extension .cdb) or one the user picks.
    /// </summary>
    public class CdbSelectionManager
    {
        public enum selectionType
        {
            NONE,
            currentCdb,
            pickCdb,
            CDBNOTFOUND
        }

        private readonly Document m_document;

        public CdbSelectionManager(Document doc)
        {
            m_document = doc;
        }

        /// <summary>
        /// The database of the document's main system, or null when the document has none.
        /// </summary>
        private string currentCdb()
        {
            string system = BrareRio.Application.Instance.MainSystemPathName(m_document);
            return string.IsNullOrEmpty(system) ? null : Path.ChangeExtension(system, ".cdb");
        }

        /// <summary>
        /// The databases that exist for the document: the one of its main system.
        /// </summary>
        public List<string> getRelatedSystems()
        {
            var systems = new List<string>();
            string current = currentCdb();
            if (current != null && File.Exists(current))
                systems.Add(current);
            return systems;
        }

        /// <summary>
        /// currentCdb for the main system's database, pickCdb for another existing file,
        /// CDBNOTFOUND for a file that does not exist and NONE for no name.
        /// </summary>
        public selectionType defineSystemType(string cdbName)
        {
            if (string.IsNullOrEmpty(cdbName))
                return selectionType.NONE;
            if (!File.Exists(cdbName))
                return selectionType.CDBNOTFOUND;
            string current = currentCdb();
            if (current != null && string.Equals(Path.GetFullPath(current), Path.GetFullPath(cdbName), StringComparison.OrdinalIgnoreCase))
                return selectionType.currentCdb;
            return selectionType.pickCdb;
        }
    }
}
