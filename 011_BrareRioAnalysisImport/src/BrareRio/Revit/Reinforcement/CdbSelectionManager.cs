using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;
using BrareRio.DB;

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
        private string m_selectedCdb;

        public CdbSelectionManager(Document doc)
        {
            m_document = doc;
        }

        /// <summary>
        /// The database getLoadCases and getDesignCases read.
        /// </summary>
        public void setSelectedCdb(string cdbPath)
        {
            m_selectedCdb = cdbPath;
        }

        /// <summary>
        /// The load cases of the selected database; empty when it cannot be opened.
        /// </summary>
        public List<CdbLoadCase> getLoadCases()
        {
            var loadCases = new List<CdbLoadCase>();
            read(sys => loadCases.AddRange(sys.readLoadCases().Where(lc => lc != null)));
            return loadCases;
        }

        /// <summary>
        /// The design cases (number and name) of the selected database, of all element kinds.
        /// </summary>
        public List<(int, string)> getDesignCases()
        {
            var designCases = new List<(int, string)>();
            read(sys =>
            {
                foreach (var kind in sys.readDesignCases().Values)
                    foreach (var dc in kind)
                        if (!designCases.Any(d => d.Item1 == dc.Id))
                            designCases.Add((dc.Id, dc.Name));
            });
            return designCases;
        }

        private void read(Action<SystemCdb> reader)
        {
            if (string.IsNullOrEmpty(m_selectedCdb) || !File.Exists(m_selectedCdb))
                return;
            using (var cdb = new FileCdb())
            {
                if (cdb.open(m_selectedCdb) == CdbError.NONE)
                    reader(new SystemCdb(cdb));
            }
        }

        /// <summary>
        /// The database of the document's main system, or null when the document has none.
        /// </summary>
        private string currentCdb()
        {
            string system = BrareRio.Application.Instance.MainSystemPathName(m_document);
            return string.IsNullOrEmpty(system) ? null : system;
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
