/*
 * Tests AnalysisResultDocumentHelper on a saved project. Its candidates are the .plb reports in
 * the system folder and its subfolders, each carrying its subfolder as both category and source
 * path. Asking to open a report that does not exist returns a message and starts no program.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>Job 40: the result documents offered for publishing.</summary>
    [Collection("ProgramStandIns")]
    public class ResultDocumentTests
    {
        [Fact]
        public void TheReportsOfTheProjectAreOfferedForPublishing()
        {
            ExternalCommandData data = CommandsAcTests.SavedProject(out string systemDir);
            Directory.CreateDirectory(Path.Combine(systemDir, "Beams"));
            // One report at the folder's root and one in Beams. The .cdb file must not be listed,
            // since only the two .plb names are expected.
            File.WriteAllText(Path.Combine(systemDir, "frame.plb"), "report");
            File.WriteAllText(Path.Combine(systemDir, "Beams", "B1.plb"), "report");
            File.WriteAllText(Path.Combine(systemDir, "frame.cdb"), "no report");
            var helper = new AnalysisResultDocumentHelper(data.Application.ActiveUIDocument.Document);
            var items = helper.GetResultDocumentCandidates();

            Assert.Equal(systemDir, helper.HomePath);
            Assert.Equal(new[] { "B1.plb", "frame.plb" }, items.Select(i => i.FileName).OrderBy(n => n).ToArray());
            var beam = items.Single(i => i.FileName == "B1.plb");
            Assert.Equal("Beams", beam.Category);
            Assert.Equal("Beams", beam.SourcePath);
            // A report at the top of the system folder has an empty source path.
            Assert.Equal(string.Empty, items.Single(i => i.FileName == "frame.plb").SourcePath);
        }

        [Fact]
        public void AMissingReportIsNotOpened()
        {
            ExternalCommandData data = CommandsAcTests.SavedProject(out string systemDir);
            string log = CommandsAcTests.UseStandIns();
            var helper = new AnalysisResultDocumentHelper(data.Application.ActiveUIDocument.Document);

            Assert.Empty(helper.GetResultDocumentCandidates());
            // With no report on disk, StartReportBrowsing returns a non-empty message. The program
            // log is never created, so nothing was launched.
            Assert.NotEqual(string.Empty, helper.StartReportBrowsing("frame.plb", null));
            Assert.False(File.Exists(log));
        }
    }
}
