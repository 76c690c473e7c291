/*
 * Requests the NOD schema twice and expects the same object both times. It then stores a
 * two-string list in the schema's "RecordList" field on a new DataStorage and reads the list back
 * in order after commit.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Xunit;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace BrareRio.Tests.Core
{
    public class SchemaProviderTests
    {
        [Fact]
        public void NodSchemaIsTheSameOnEachRequestAndKeepsItsRecordList()
        {
            Schema schema = SchemaProvider.instance().getSchema(SchemaProvider.Schema.NOD);
            Assert.Same(schema, SchemaProvider.instance().getSchema(SchemaProvider.Schema.NOD));

            Document doc = CoreModel.NewDocument();
            DataStorage storage;
            using (var trx = new Transaction(doc, "nod"))
            {
                trx.Start();
                // The storage is created and the entity set inside one transaction, while the read
                // afterwards runs outside any transaction.
                storage = DataStorage.Create(doc);
                var entity = new Entity(schema);
                entity.Set<IList<string>>("RecordList", new List<string> { "a", "b" });
                storage.SetEntity(entity);
                trx.Commit();
            }

            IList<string> records = storage.GetEntity(schema).Get<IList<string>>("RecordList");
            Assert.Equal(new[] { "a", "b" }, records);
        }
    }
}
