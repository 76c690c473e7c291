/*
 * Checks DatWriter's per-item format strings, its sharing of one file between writers, and
 * Glossary.BuildUniqueName's numbering and shortening. Record is a minimal IDatInputRecord whose
 * dictionary gives "nr" a format and a unit and gives "t" empty ones. FormatOf can then be
 * compared across three cases: both defined, both empty, and a key not in the record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>
    /// The writing of the solver's .dat input (part 009: DatWriter, the naming rule of Glossary).
    /// (The run of the solver on a written .dat, job 35, is checked in Export.ExportCommandsTests.)
    /// </summary>
    [Collection("ProgramStandIns")]
    public class ExportDatTests
    {
        private sealed class Record : IDatInputRecord
        {
            /// <summary>
            /// FormatOf takes the first tuple item as the numeric format and the second as the
            /// unit, whatever the item names say. ("0.", "m") yields " nr {0:0.}[m]", and empty
            /// items give the bare placeholder a missing key gets.
            /// </summary>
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
            // The "0." custom format keeps no decimals, so 12.3 is printed as 12.
            Assert.Equal(" nr 12[m]", string.Format(DatWriter.FormatOf(record, "nr"), 12.3));
        }

        [Fact]
        public void AJoinedWriterWritesIntoTheSameFileAndLeavesItOpenForItsOwner()
        {
            // The "sub" folder is never created by the test, so the writer must create it for the
            // file to be written.
            string dat = Path.Combine(NewDir(), "sub", "slab.dat");
            using (var owner = new DatWriter(dat))
            {
                owner.WriteHEAD(null);
                // The joined writer is disposed before the owner writes END. The END line in the
                // file shows that disposing it left the shared file open.
                using (var joined = new DatWriter(owner))
                    joined.WriteCommentLine("joined");
                owner.WriteEnd();
            }

            // WriteHEAD(null) leaves a trailing space after HEAD, and a comment line is prefixed
            // with "!".
            Assert.Equal(new[] { "HEAD ", "!joined", "END" }, File.ReadAllLines(dat));
        }

        [Fact]
        public void UniqueNamesCountUpTheHighestNumberAndFitTheMaximumLength()
        {
            var known = new[] { "Wall", "Wall (2)", "Wall (5)", "Foundation", "Foundation (11)" };

            Assert.Equal("Slab", Glossary.BuildUniqueName("Slab", known));
            // The known numbers for Wall are 2 and 5, so the next name uses the highest plus one,
            // 6, not the first gap, 3. A name that already carries a counter, like "Wall (2)", is
            // counted from its base.
            Assert.Equal("Wall (6)", Glossary.BuildUniqueName("Wall", known));
            Assert.Equal("Wall (6)", Glossary.BuildUniqueName("Wall (2)", known));
            // With a maximum of 10, the counter " (12)" takes 5 characters, leaving 5 for the
            // base: "Found (12)".
            Assert.Equal("Found (12)", Glossary.BuildUniqueName("Foundation", known, 10));
        }

        [Fact]
        public void AKnownNameWithACounterLongerThanTheMaximumLengthIsCountedUpAndShortened()
        {
            var known = new[] { "Foundation", "Foundation (11)" };

            // The counter is stripped before counting, so the base is Foundation, its highest
            // known number 11 becomes 12, and the base is then cut to fit 10 characters.
            Assert.Equal("Found (12)", Glossary.BuildUniqueName("Foundation (11)", known, 10));
        }
    }
}
