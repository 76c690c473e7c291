// Lists the processes that hold a file open (missing from the repo): written from its caller
// SlabDesignDatWriter.CreateCalculationFile, which logs them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace BrareRio.FileSystem
{
    public static class ProcessInfo
    {
        /// <summary>
        /// The processes that have the file open, found through the open file handles the system
        /// lists per process (/proc/&lt;id&gt;/fd); empty where the system lists none.
        /// </summary>
        public static List<Process> WhoIsLocking(string path)
        {
            var result = new List<Process>();
            string full = System.IO.Path.GetFullPath(path);
            if (!Directory.Exists("/proc"))
                return result;
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                if (!int.TryParse(System.IO.Path.GetFileName(dir), out int id))
                    continue;
                try
                {
                    foreach (string fd in Directory.GetFiles(System.IO.Path.Combine(dir, "fd")))
                    {
                        if (ReadLink(fd) == full)
                        {
                            result.Add(Process.GetProcessById(id));
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // A process that ended or whose handles may not be read is skipped.
                }
            }
            return result;
        }

        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static string ReadLink(string path)
        {
            byte[] buffer = new byte[4096];
            int n = readlink(path, buffer, buffer.Length);
            return n > 0 ? System.Text.Encoding.UTF8.GetString(buffer, 0, n) : null;
        }
    }
}
