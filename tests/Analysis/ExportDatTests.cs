using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>
    /// The writing of the solver's .dat input (part 009: DatWriter, the naming rule of Glossary)
    /// and the run of the solver on a written .dat (job 35: SystemGenerateWorker.StartWPS).
    /// </summary>
    [Collection("ProgramStandIns")]
    public class ExportDatTests
    {
        private sealed class Record : IDatInputRecord
        {
            public Dictionary<string, (string Description, string Value, string DatInput)> AttributeDictionary { get; } =
                new Dictionary<string, (string, string, string)> { ["nr"] = ("0.", "m", null), ["t"] = ("", "", null) };
        }

        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "export_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void FormatOfAddsTheFormatAndUnitOfAnItemOnlyWhereTheRecordDefinesThem()
        {
            var record = new Record();

            Assert.Equal(" nr {0:0.}[m]", DatWriter.FormatOf(record, "nr"));
            Assert.Equal(" t {0}", DatWriter.FormatOf(record, "t"));
            Assert.Equal(" x {0}", DatWriter.FormatOf(record, "x"));
            Assert.Equal(" nr 12[m]", string.Format(DatWriter.FormatOf(record, "nr"), 12.3));
        }

        [Fact]
        public void AJoinedWriterWritesIntoTheSameFileAndLeavesItOpenForItsOwner()
        {
            string dat = Path.Combine(NewDir(), "sub", "slab.dat");
            using (var owner = new DatWriter(dat))
            {
                owner.WriteHEAD(null);
                using (var joined = new DatWriter(owner))
                    joined.WriteCommentLine("joined");
                owner.WriteEnd();
            }

            Assert.Equal(new[] { "HEAD ", "!joined", "END" }, File.ReadAllLines(dat));
        }

        [Fact]
        public void UniqueNamesCountUpTheHighestNumberAndFitTheMaximumLength()
        {
            var known = new[] { "Wall", "Wall (2)", "Wall (5)", "Foundation", "Foundation (11)" };

            Assert.Equal("Slab", Glossary.BuildUniqueName("Slab", known));
            Assert.Equal("Wall (6)", Glossary.BuildUniqueName("Wall", known));
            Assert.Equal("Wall (6)", Glossary.BuildUniqueName("Wall (2)", known));
            Assert.Equal("Found (12)", Glossary.BuildUniqueName("Foundation", known, 10));
        }

        [Fact]
        public void TheSolverIsStartedOnTheWrittenDatFileInItsFolder()
        {
            string standIns = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(ExportDatTests).Assembly.CodeBase).LocalPath),
                "..", "..", "..", "stubs", "ProgramStandIns", "bin", "Debug"));
            Registry.writeBrarerioConfigurationKey(ResourceProvider.RevitAddin.AnalysisAndDesign, "AnalysisExecutablePath", standIns);
            string dir = NewDir();
            string dat = Path.Combine(dir, "hall_foot.dat");
            File.WriteAllText(dat, "PROG FOOTING\nEND\n");

            Assert.False(SystemGenerateWorker.StartWPS(null, Path.Combine(dir, "missing.dat")));
            Assert.True(SystemGenerateWorker.StartWPS(null, dat));

            // The run is a task of the task monitor: the stand-in solver, in the folder of the .dat.
            AnalysisTask task = AnalysisTaskManager.Instance.Tasks.ToList().Single(t => t.WorkingDirectory == dir);
            for (int i = 0; i < 300 && task.State == AnalysisTaskState.ANALYSIS_TASK_WORKING; i++)
                Thread.Sleep(100);
            Assert.Equal(Path.Combine(standIns, "sps.exe"), task.Program);
            Assert.Equal("\"" + dat + "\" /S\"" + standIns + "\" /utf8", task.Options);
            Assert.Equal(AnalysisTaskState.ANALYSIS_TASK_FINISHED, task.State);
        }
    }
}
