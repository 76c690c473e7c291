/*
 * Writes into the project's and the elements' dictionaries inside Revit transactions and reads the
 * entries back afterwards. It covers plain values and XYZ points, objects stored through
 * serialization, one key set on several elements at once, removal, and a rolled-back write.
 */
using System;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using Xunit;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace BrareRio.Tests.Core
{
    public class DictionaryAccessTests
    {
        [Fact]
        public void ProjectDictionaryKeepsValuesAndSerializedObjects()
        {
            Document doc = CoreModel.NewDocument();
            using (var trx = new Transaction(doc, "write"))
            {
                trx.Start();
                var access = new ProjectDictionaryAccess(doc);
                access.writeToDictionary("count", 3);
                access.writeToDictionary("origin", new XYZ(1, 2, 3));
                access.serializeToDictionary("info", new VersionInfo { AssemblyVersionString = "1.2", FormatVersion = 7 });
                trx.Commit();
            }

            // Reading goes through a separate accessor, after Commit.
            var reader = new ProjectDictionaryAccess(doc);
            Assert.True(reader.readFromDictionary("count", out int count));
            Assert.Equal(3, count);
            Assert.True(reader.readFromDictionary("origin", out XYZ origin));
            Assert.True(origin.IsAlmostEqualTo(new XYZ(1, 2, 3)));
            Assert.True(reader.deserializeFromDictionary("info", out VersionInfo info));
            Assert.Equal("1.2", info.AssemblyVersionString);
            Assert.Equal(7, info.FormatVersion);
            // A key that was never written is reported by a false return, not by an exception.
            Assert.False(reader.readFromDictionary("missing", out int _));
        }

        [Fact]
        public void ElementDictionaryKeepsEntriesPerElementAndRemovesThem()
        {
            Document doc = CoreModel.NewDocument();
            Element first = CoreModel.AddElement(doc, BuiltInCategory.OST_Walls);
            Element second = CoreModel.AddElement(doc, BuiltInCategory.OST_Walls);
            using (var trx = new Transaction(doc, "write"))
            {
                trx.Start();
                DictionaryAccess.Set(first, "name", "first");
                // One call writes the same key and value to both elements through their ids.
                DictionaryAccess.Set(doc, new[] { first.Id, second.Id }, "shared", 2.5);
                // The removal happens in the same transaction as the writes, so after commit
                // "name" is gone from first while "shared" stays on both elements.
                new ElementDictionaryAccess(first).removeFromDictionary("name");
                trx.Commit();
            }

            Assert.False(DictionaryAccess.Get(first, "name", out string _));
            Assert.Equal(2.5, DictionaryAccess.Get<double>(first, "shared"));
            Assert.Equal(2.5, DictionaryAccess.Get<double>(second, "shared"));
        }

        [Fact]
        public void RolledBackWriteIsNotKept()
        {
            Document doc = CoreModel.NewDocument();
            Element wall = CoreModel.AddElement(doc, BuiltInCategory.OST_Walls);
            using (var trx = new Transaction(doc, "write"))
            {
                trx.Start();
                DictionaryAccess.Set(wall, "id", Guid.NewGuid().ToString());
                // Rolling back discards the dictionary write made inside the transaction, so the
                // later read finds no "id".
                trx.RollBack();
            }

            Assert.False(DictionaryAccess.Get(wall, "id", out string _));
        }
    }
}
