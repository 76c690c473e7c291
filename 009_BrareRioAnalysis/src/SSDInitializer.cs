using System.Collections.Generic;
using System.IO;

namespace BrareRio.DB
{
    /// <summary>Makes a system database from a .brarerio project.</summary>
    public static class SSDInitializer
    {
        /// <summary>
        /// Copies every record of the project (its records are kept as in a database) into the
        /// database at cdbPath. False when the project is missing, cannot be read as records or
        /// has no system record, or the database cannot be opened.
        /// </summary>
        public static bool initializeCdbFromBrarerio(string brarerioPath, string cdbPath)
        {
            if (string.IsNullOrWhiteSpace(brarerioPath) || string.IsNullOrWhiteSpace(cdbPath) || !File.Exists(brarerioPath))
                return false;
            using (FileCdb project = new FileCdb())
            using (FileCdb cdb = new FileCdb())
            {
                if (project.open(brarerioPath) != CdbError.no_error || !CdbHelper.hasSystemInfoData(project))
                    return false;
                if (cdb.open(cdbPath) != CdbError.no_error)
                    return false;
                SortedSet<int> groups = new SortedSet<int>();
                int kwh = -1, kwl = -1;
                while (project.getNextKey(ref kwh, ref kwl) == CdbError.NONE)
                    groups.Add(kwh);
                foreach (int group in groups)
                    CdbHelper.copy(project, cdb, group);
                cdb.flush();
            }
            return File.Exists(cdbPath);
        }
    }
}
