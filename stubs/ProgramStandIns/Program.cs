// Stand-in for the external programs the analysis add-in starts (sps solver, wingraf, ted,
// animator, ssd, ursula, supportassistant, cmd): not those programs, written from their callers.
using System;
using System.IO;
using System.Linq;

namespace ProgramStandIns
{
    /// <summary>
    /// Records each call (program name, working folder, arguments) as one line of calls.log beside
    /// the program, or of the file the environment variable BRARERIO_STANDIN_LOG names.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string exe = System.Reflection.Assembly.GetEntryAssembly().Location;
            string name = Path.GetFileNameWithoutExtension(exe).ToLowerInvariant();
            string log = Environment.GetEnvironmentVariable("BRARERIO_STANDIN_LOG");
            if (string.IsNullOrEmpty(log))
                log = Path.Combine(Path.GetDirectoryName(exe), "calls.log");
            string line = name + "\t" + Environment.CurrentDirectory + "\t" + string.Join("\t", args);
            File.AppendAllText(log, line + Environment.NewLine);
            return 0;
        }
    }
}
