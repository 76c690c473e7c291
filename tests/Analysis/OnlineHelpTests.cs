/*
 * Checks that the help and release-notes commands succeed and print a URL made of the help root
 * registered under analysis_design plus a page name. Each command runs against a fresh document
 * while the console is redirected, and the test searches the captured text.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>Job 51: the help commands open pages under the help root the start-up adds.</summary>
    [Collection("Console")]
    public class OnlineHelpTests
    {
        /// <summary>
        /// Returns all console output of one command run. The help root is set before Execute, so
        /// the URLs the test expects are that root followed by a page name.
        /// </summary>
        private static string Run(IExternalCommand cmd)
        {
            var doc = new Document();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            BrareRio.Application.Instance.RevitUIApplication = uiApp;
            // the start-up adds the root under analysis_design
            BrareRio.Application.Instance.HelpRootPath[ResourceProvider.RevitAddin.analysis_design] = "https://help.example/analysis/en/";
            // The previous writer is kept so that the finally block can restore it even when the
            // assertion throws. Without this, later tests in the Console collection would write
            // into this buffer.
            TextWriter old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                string message = string.Empty;
                Result result = cmd.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                // The command's message becomes the assertion text, so a failed run shows the
                // reason the command gave.
                Assert.True(result == Result.Succeeded, message);
            }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        [Fact]
        public void HelpAndReleaseNotesOpenUnderTheHelpRoot()
        {
            // index.html for help and release_notes.html for release notes, both appended to the
            // root set in Run.
            Assert.Contains("Help: Url https://help.example/analysis/en/index.html", Run(new CmdOnlineHelp()));
            Assert.Contains("Help: Url https://help.example/analysis/en/release_notes.html", Run(new CmdOnlineReleaseNotes()));
        }
    }
}
