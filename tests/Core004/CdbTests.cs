/*
 * Tests the CDB record store, where each record sits under two integer keys, kwh and kwl, with
 * kNew starting a key's records and kNext appending to them. Rec structs are written as raw bytes
 * through ICdb.write. They are read back through CdbHelper, CdbRawDataHelper and CdbActionHelper
 * after reopening, walking, syncing, copying, filtering, deleting and removing. Each temporary
 * path goes into _paths. Dispose deletes whichever of those files still exist; xUnit calls it
 * after each test on that test's own instance of the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DB;
using Xunit;

namespace BrareRio.Tests.Core004
{
    public class CdbTests : IDisposable
    {
        /// <summary>
        /// Sequential layout keeps Id before Value, so the bytes written from a Rec read back into
        /// the same fields. With the double aligned to 8 bytes, sizeof(Rec) is 16: Id at offset 0,
        /// four bytes of padding, then Value at offset 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Rec
        {
            public int Id;
            public double Value;
        }

        /// <summary>
        /// Paths handed out by NewPath, kept so that Dispose can delete them after the test.
        /// </summary>
        private readonly List<string> _paths = new List<string>();

        private string NewPath()
        {
            // The "N" format gives 32 hex digits without dashes, so each call names a different
            // file; nothing is created here.
            string path = Path.Combine(Path.GetTempPath(), "core004_" + Guid.NewGuid().ToString("N") + ".cdb");
            _paths.Add(path);
            return path;
        }

        public void Dispose()
        {
            foreach (string path in _paths)
                if (File.Exists(path))
                    File.Delete(path);
        }

        /// <summary>
        /// r is a stack local, so its address can be taken without fixed. The call writes
        /// sizeof(Rec) bytes from that address, and the test fails unless write reports NONE.
        /// </summary>
        private static unsafe void Write(ICdb cdb, int kwh, int kwl, int id, double value, CdbReadWriteMode mode)
        {
            Rec r = new Rec { Id = id, Value = value };
            Assert.Equal(CdbError.NONE, cdb.write(kwh, kwl, &r, (ulong)sizeof(Rec), mode));
        }

        private FileCdb Open(string path)
        {
            FileCdb cdb = new FileCdb();
            Assert.Equal(CdbError.Okay, cdb.open(path));
            return cdb;
        }

        [Fact]
        public void RecordsWrittenThroughICdbAreReadBackFromTheFileAfterReopening()
        {
            string path = NewPath();
            // Disposing the ICdb at the end of this block closes the file, so the second Open
            // reads what reached the disk.
            using (ICdb cdb = Open(path))
            {
                Write(cdb, 12, 3, 1, 1.5, CdbReadWriteMode.kNew);
                // kNext appends a second record under 12/3, after the one kNew wrote on the line
                // before.
                Write(cdb, 12, 3, 2, 2.5, CdbReadWriteMode.kNext);
                Write(cdb, 12, 7, 7, 7.5, CdbReadWriteMode.kNew);
                // A record under 10/0 is what hasSystemInfoData finds below; SystemTests writes
                // its system record under the same keys.
                Write(cdb, 10, 0, 10, 0.0, CdbReadWriteMode.kNew);
            }

            using (FileCdb cdb = Open(path))
            {
                // Without a mode, the first record under the key is read. Each NextRecord read
                // moves one record further, and reading past the second record gives null rather
                // than a default Rec.
                Rec? first = CdbHelper.readData<Rec>(cdb, 12, 3);
                Rec? second = CdbHelper.readData<Rec>(cdb, 12, 3, CdbReadWriteMode.NextRecord);
                Rec? past = CdbHelper.readData<Rec>(cdb, 12, 3, CdbReadWriteMode.NextRecord);
                Assert.Equal(1, first.Value.Id);
                Assert.Equal(2.5, second.Value.Value);
                Assert.Null(past);
                // GetKeysForKwh returns the kwl values present under a kwh, and an empty set for a
                // kwh that was never written.
                Assert.Equal(new HashSet<int> { 3, 7 }, cdb.GetKeysForKwh(12));
                Assert.Empty(cdb.GetKeysForKwh(13));
                Assert.True(CdbHelper.hasSystemInfoData(cdb));
                Assert.Equal(path, cdb.Path);
            }
        }

        [Fact]
        public void GetNextKeyWalksTheKeysInOrderAndLeavesTheKwhAtTheEnd()
        {
            using (FileCdb cdb = Open(NewPath()))
            {
                Write(cdb, 12, 7, 0, 0, CdbReadWriteMode.kNew);
                Write(cdb, 12, 3, 0, 0, CdbReadWriteMode.kNew);
                Write(cdb, 1, 5, 0, 0, CdbReadWriteMode.kNew);
                var seen = new List<int>();
                int kwh = 12, kwl = 0;
                // getNextKey is expected to give the kwl values under 12 in ascending order,
                // although 7 was written before 3. The loop ends as soon as getNextKey moves kwh
                // off 12, so the record under 1/5 never enters seen.
                for (CdbHelper.getNextKey(cdb, ref kwh, ref kwl); kwh == 12; CdbHelper.getNextKey(cdb, ref kwh, ref kwl))
                    seen.Add(kwl);
                Assert.Equal(new[] { 3, 7 }, seen);
            }
        }

        [Fact]
        public void CopyTakesTheSourceKeysAndSyncOnlyTheKeysTheTargetHas()
        {
            using (FileCdb from = Open(NewPath()))
            using (FileCdb to = Open(NewPath()))
            using (FileCdb copied = Open(NewPath()))
            {
                Write(from, 1, 3, 3, 3.0, CdbReadWriteMode.kNew);
                Write(from, 1, 4, 4, 4.0, CdbReadWriteMode.kNew);
                Write(from, 1, 4, 5, 5.0, CdbReadWriteMode.kNext);
                Write(to, 1, 4, 0, 0.0, CdbReadWriteMode.kNew);

                // sync writes only into keys the target already has. So 1/3 is not created, while
                // the single record under 1/4 is replaced by the source's two records, 4 then 5.
                CdbHelper.sync(from, to, 1);
                Assert.False(to.exists(1, 3));
                Assert.Equal(4, CdbHelper.readData<Rec>(to, 1, 4).Value.Id);
                Assert.Equal(5, CdbHelper.readData<Rec>(to, 1, 4, CdbReadWriteMode.NextRecord).Value.Id);

                // copy, by contrast, brings every kwl under kwh 1 into an empty file.
                CdbHelper.copy(from, copied, 1);
                Assert.Equal(new HashSet<int> { 3, 4 }, copied.GetKeysForKwh(1));
            }
        }

        [Fact]
        public void RawDataOfTheRecordsTheFilterTakesIsWrittenBackAsThoseRecords()
        {
            using (FileCdb from = Open(NewPath()))
            using (FileCdb to = Open(NewPath()))
            {
                Write(from, 14, 1, 1, 1.0, CdbReadWriteMode.kNew);
                Write(from, 14, 1, 2, 2.0, CdbReadWriteMode.kNext);
                Write(from, 14, 1, 3, 3.0, CdbReadWriteMode.kNext);
                Write(to, 14, 1, 9, 9.0, CdbReadWriteMode.kNew);

                // The filter keeps the records with ids 2 and 3 of the three. Writing their raw
                // bytes back replaces the target's record 9, and the records then end after 3.
                byte[] raw = CdbRawDataHelper.readRawDataFromCDB(from, 14, 1, id => id >= 2);
                Assert.True(CdbRawDataHelper.writeRawDataToCDB(to, 14, 1, raw));

                Assert.Equal(2, CdbHelper.readData<Rec>(to, 14, 1).Value.Id);
                Assert.Equal(3.0, CdbHelper.readData<Rec>(to, 14, 1, CdbReadWriteMode.kNext).Value.Value);
                Assert.Null(CdbHelper.readData<Rec>(to, 14, 1, CdbReadWriteMode.kNext));
                // A key with no records yields null rather than an empty array.
                Assert.Null(CdbRawDataHelper.readRawDataFromCDB(from, 14, 2));
            }
        }

        [Fact]
        public void ADefaultActionCreatedFromItsNameExistsUnderThatName()
        {
            using (FileCdb cdb = Open(NewPath()))
            {
                Assert.True(CdbActionHelper.createDefaultActionFromName(cdb, "G"));
                Assert.True(CdbActionHelper.existsAction(cdb, "G"));
                Assert.False(CdbActionHelper.existsAction(cdb, "Q"));
            }
        }

        [Fact]
        public void KeysAllDeletedFromANodCdbStayDeletedWhenItIsFlushedAndOpenedAgain()
        {
            string dir = Path.Combine(Path.GetTempPath(), "core004_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The document gets a path inside a new temporary folder, and the finally block
            // deletes that folder together with anything written there.
            Document doc = new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);
            doc.PathName = Path.Combine(dir, "nod.rvt");
            BrareRio.Application.Instance.RevitUIApplication = new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };
            string path = BrareRio.Application.Instance.MainSystemPathName(doc);
            try
            {
                // All three NodCdb instances open inside one Revit transaction, which is committed
                // only after the last check.
                using (var trx = new Transaction(doc, "nod"))
                {
                    trx.Start();
                    var cdb = new NodCdb(path);
                    Assert.Equal(CdbError.NONE, cdb.open(path));
                    Write(cdb, 12, 3, 1, 1.5, CdbReadWriteMode.kNew);
                    // flush and then close before each new NodCdb, so the next instance opens on
                    // the state just written.
                    cdb.flush();
                    cdb.close();

                    cdb = new NodCdb(path);
                    cdb.open(path);
                    Assert.True(cdb.exists(12, 3));
                    // del with only a kwh removes every kwl under it; the third instance confirms
                    // that the deletion survived the flush.
                    Assert.Equal(CdbError.NONE, cdb.del(12));
                    cdb.flush();
                    cdb.close();

                    cdb = new NodCdb(path);
                    cdb.open(path);
                    Assert.False(cdb.exists(12, 3));
                    trx.Commit();
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void RemoveClosesAndDeletesTheFile()
        {
            string path = NewPath();
            FileCdb cdb = Open(path);
            Write(cdb, 1, 1, 1, 1, CdbReadWriteMode.kNew);
            // flush puts the data on disk so the file exists before remove, which is expected both
            // to close the store and to delete the file.
            cdb.flush();
            Assert.True(File.Exists(path));
            cdb.remove();
            Assert.False(cdb.isOpen());
            Assert.False(File.Exists(path));
        }
    }
}
