/*
 * Checks how CDBaseEntity records built from a CDB are reconciled with a newer CDB, and that
 * records of different keys refuse to join. Each test opens fresh FileCdb files with NewCdb, fills
 * keyed raw records with Put, and builds entities from them with CreateFromCDB; Stored also gives
 * an entity the element id a stored record carries. The update test builds its list from one CDB,
 * closes that CDB, and then hands the list to UpdateFromCDB with a second CDB. It reads the result
 * back from the same list by position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareRio.Analysis;
using BrareRio.DB;
using BrareRio.DBUtils;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>
    /// The CDB records a project keeps in its document (CDBaseEntity): the rules the system
    /// settings command (CallSystemDlg) and the start-up's database update rest on.
    /// </summary>
    public class CdbEntitiesAcTests
    {
        /// <summary>
        /// Every call opens a new file named by a fresh GUID in the temp folder, so no two tests
        /// share CDB contents; any result of open other than NONE fails the test here.
        /// </summary>
        private static FileCdb NewCdb()
        {
            var cdb = new FileCdb();
            Assert.Equal(CdbError.NONE, cdb.open(Path.Combine(Path.GetTempPath(), "entities_" + Guid.NewGuid().ToString("N") + ".cdb")));
            return cdb;
        }

        /// <summary>
        /// The raw record is a byte-length prefix followed by each value as a 4-byte integer in
        /// BitConverter's byte order. For values 1, 100 the prefix is 8 and the array is 12 bytes
        /// long.
        /// </summary>
        private static void Put(ICdb cdb, int kwh, int kwl, params int[] values)
        {
            var raw = new List<byte>();
            raw.AddRange(BitConverter.GetBytes(values.Length * 4));
            foreach (int v in values)
                raw.AddRange(BitConverter.GetBytes(v));
            Assert.True(CdbRawDataHelper.writeRawDataToCDB(cdb, kwh, kwl, raw.ToArray()));
        }

        /// <summary>
        /// ElementId is set through the IStorableData cast, giving each entity the identity a
        /// record read back from the document would have.
        /// </summary>
        private static CDBaseEntity Stored(ICdb cdb, int kwh, int kwl, int elementId)
        {
            CDBaseEntity e = CDBaseEntity.CreateFromCDB(cdb, kwh, kwl);
            ((IStorableData)e).ElementId = elementId;
            return e;
        }

        [Fact]
        public void UpdateFromTheCdbKeepsOneRecordPerKeyTakesTheCdbDataAndAddsNewKeys()
        {
            List<CDBaseEntity> stored;
            using (FileCdb old = NewCdb())
            {
                Put(old, 10, 1, 1, 100);
                Put(old, 1, 7, 7, 30);
                // the same key stored twice
                stored = new List<CDBaseEntity> { Stored(old, 10, 1, 5), Stored(old, 10, 1, 3), Stored(old, 1, 7, 8) };
            }
            using (FileCdb current = NewCdb())
            {
                Put(current, 10, 1, 1, 200);
                Put(current, 2, 4, 4, 2);

                // UpdateFromCDB works on the list in place: it marks entries for removal and
                // appends entries for keys it has not seen, which is why the assertions index into
                // the same list.
                CDBaseEntity.UpdateFromCDB(current, stored);

                // one of the two records of 10/1 is kept and takes the CDB's data; 1/7 is gone from the CDB
                CDBaseEntity kept = stored.Take(2).Single(e => !e.IsMarkedForRemoval);
                Assert.Equal(CdbRawDataHelper.readRawDataFromCDB(current, 10, 1), kept._rawData);
                Assert.True(stored[2].IsMarkedForRemoval);
                // Entries past the first three are the additions. 2/4 is the only key in the
                // current CDB with no stored record, so exactly one is expected, named "kwh/kwl".
                CDBaseEntity added = stored.Skip(3).Single();
                Assert.Equal("2/4", added.Name);
                Assert.False(added.IsMarkedForRemoval);
            }
        }

        [Fact]
        public void RecordsOfAnotherKeyAreNotJoined()
        {
            using (FileCdb cdb = NewCdb())
            {
                Put(cdb, 10, 1, 1);
                Put(cdb, 10, 2, 2);
                CDBaseEntity first = CDBaseEntity.CreateFromCDB(cdb, 10, 1);

                // Joining across keys (10/1 with 10/2) throws, and CreateFromCDB gives null for a
                // key the CDB lacks (10/3).
                Assert.Throws<Exception>(() => first.JoinData(CDBaseEntity.CreateFromCDB(cdb, 10, 2)));
                Assert.Null(CDBaseEntity.CreateFromCDB(cdb, 10, 3));
            }
        }
    }
}
