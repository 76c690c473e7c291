/*
 * Supplies the project and setup helpers shared by the analysis command tests, and checks two
 * commands that have no licence check. SavedProject builds a document with a path, links it to a
 * UI document and application, registers that application in BrareRio.Application.Instance, and
 * creates the system folder named after the .rvt. UseStandIns writes the executable-path setting
 * and puts a fresh log path into an environment variable. Both change process-wide state, so the
 * classes using them share the "ProgramStandIns" collection, which xUnit runs one test at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>
    /// Commands of part 009 (files A to C) without a licence check. Those that start external
    /// programs find the program stand-ins (stubs/ProgramStandIns) through the AnalysisExecutablePath
    /// setting, as the code reads it.
    /// </summary>
    [Collection("ProgramStandIns")]
    public class CommandsAcTests
    {
        internal static string StandInDir()
        {
            // CodeBase is a URI, so it is turned into a local path first. The result is resolved
            // three levels above the test assembly's folder, so the build layout must keep that
            // relative position.
            string bin = Path.GetDirectoryName(new Uri(typeof(CommandsAcTests).Assembly.CodeBase).LocalPath);
            return Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "stubs", "ProgramStandIns", "bin", "Debug"));
        }

        /// <summary>A saved project frame.rvt in a new folder; its main system is frame/frame.cdb.</summary>
        internal static ExternalCommandData SavedProject(out string systemDir)
        {
            // A new GUID folder per call gives every test its own project and system folder.
            string dir = Path.Combine(Path.GetTempPath(), "analysis_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var doc = new Document { PathName = Path.Combine(dir, "frame.rvt") };
            var uiDoc = new UIDocument(doc);
            var uiApp = new UIApplication { ActiveUIDocument = uiDoc };
            // The UI document and application are linked both ways, so code starting from either
            // reaches the other.
            uiDoc.Application = uiApp;
            // This global is replaced on every call, so the last project built is the one code
            // reading Application.Instance sees.
            BrareRio.Application.Instance.RevitUIApplication = uiApp;
            // The system folder is named after the project file without its extension: frame.rvt
            // gives a "frame" folder holding frame.cdb.
            systemDir = Path.Combine(dir, "frame");
            Directory.CreateDirectory(systemDir);
            return new ExternalCommandData(uiApp);
        }

        /// <summary>Points the setting at the stand-ins and makes their call log a new file.</summary>
        internal static string UseStandIns()
        {
            Registry.writeBrarerioConfigurationKey(ResourceProvider.RevitAddin.AnalysisAndDesign, "AnalysisExecutablePath", StandInDir());
            string log = Path.Combine(Path.GetTempPath(), "standin_" + Guid.NewGuid().ToString("N") + ".log");
            // An environment variable set here is inherited by processes this test process starts,
            // which is how the log path reaches them.
            Environment.SetEnvironmentVariable("BRARERIO_STANDIN_LOG", log);
            return log;
        }

        [Fact]
        public void TheHostRunsTheDummyCommandFromItsManifest()
        {
            string bin = Path.GetDirectoryName(new Uri(typeof(CommandsAcTests).Assembly.CodeBase).LocalPath);
            string hostDir = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "stubs", "RevitHost", "bin", "Debug"));
            string exe = Path.Combine(hostDir, "RevitHost.exe");
            string arguments = "\"" + Path.Combine("..", "..", "example.model") + "\" run CallDummy";
            // Under Mono the host is started through the mono command, with the exe path quoted
            // ahead of the arguments; elsewhere the exe is started directly.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new System.Diagnostics.ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = hostDir,
            };
            using (var process = System.Diagnostics.Process.Start(info))
            {
                // All output is read before WaitForExit, so a host that fills the redirected pipe
                // cannot block both processes.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The two lines must be adjacent and separated by the platform's newline.
                Assert.Contains("Running BrareRio.Analysis.CallDummy" + Environment.NewLine + "Result: Succeeded", output);
            }
        }

        [Fact]
        public void LicenceUpdateIsCancelledWhenTheLicenceServiceRefuses()
        {
            ExternalCommandData data = SavedProject(out string systemDir);
            string message = string.Empty;

            // Only the result is checked; the message filled by ref is not.
            Assert.Equal(Result.Cancelled, new CallLicenseUpdate().Execute(data, ref message, new ElementSet()));
        }
    }
}
