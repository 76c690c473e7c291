/*
 * Checks the Dynamo Analyze node. The configured analysis executable path is pointed at a folder
 * of test programs that log each call to the file named by BRARERIO_STANDIN_LOG. Calculate is
 * expected to return the .dat path after a run and to return failure text, without running, when
 * the file is missing. Exactly one call is expected in the log.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using RevitServices.Persistence;
using Xunit;

namespace BrareRio.Tests.Dynamo
{
    [Collection("ProgramStandIns")]
    public class AnalyzeNodeTests
    {
        [Fact]
        public void CalculateRunsTheSolverOnTheDatFileAndReturnsItsPath()
        {
            // The folder is found from the test assembly's location, three levels up and then down
            // into the test programs' build output, so it depends on the build layout.
            string standIns = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(AnalyzeNodeTests).Assembly.CodeBase).LocalPath),
                "..", "..", "..", "stubs", "ProgramStandIns", "bin", "Debug"));
            Registry.writeBrarerioConfigurationKey(ResourceProvider.RevitAddin.AnalysisAndDesign, "AnalysisExecutablePath", standIns);
            string log = Path.Combine(Path.GetTempPath(), "standin_" + Guid.NewGuid().ToString("N") + ".log");
            // The variable is set on this process so that the programs it starts inherit it.
            Environment.SetEnvironmentVariable("BRARERIO_STANDIN_LOG", log);
            string dir = Path.Combine(Path.GetTempPath(), "analyze_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string dat = Path.Combine(dir, "hall.dat");
            File.WriteAllText(dat, "END\n");
            // Calculate runs with a new project set as DocumentManager's current UI document.
            Document doc = new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);
            DocumentManager.Instance.CurrentUIDocument = new UIDocument(doc);

            Assert.Equal(dat, Analyze.Calculate(dat));
            // no .dat, no run: the node answers with its failure text
            Assert.Equal("Something went wrong!", Analyze.Calculate(Path.Combine(dir, "missing.dat")));

            // the node waits for the solver, which has written its call by then
            string[] call = File.ReadAllLines(log).Single().Split('\t');
            Assert.Equal(new[] { "sps", dir, dat }, call.Take(3));
        }
    }
}
