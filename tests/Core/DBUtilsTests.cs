using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using Xunit;

namespace BrareRio.Tests.Core
{
    public class DBUtilsTests
    {
        /// <summary>Data of a class that a stored mapping does not hold; it notes when it is built.</summary>
        [Serializable]
        public class OtherData
        {
            public static bool Built;

            [OnDeserialized]
            private void done(StreamingContext context)
            {
                Built = true;
            }
        }

        [Fact]
        public void ReadingStoredDataBuildsNoObjectOfAClassTheStoredClassDoesNotHold()
        {
            var doc = new Document();
            var map = new MappedBrarerioMaterialDictionary();
            map.AddMapping("C30/37", 1);
            StorableDataHelper<MappedBrarerioMaterialDictionary>.Write(doc, map);

            // the material mapping's entity now holds the bytes another class wrote
            var storage = (DataStorage)doc.GetElement(new ElementId(((IStorableData)map).ElementId));
            Entity entity = storage.GetEntity(Schema.Lookup(((IStorableData)map).SchemaGUID));
            using (var ms = new MemoryStream())
            using (var t = new Autodesk.Revit.DB.Transaction(doc, "Other data"))
            {
                new BinaryFormatter().Serialize(ms, new OtherData());
                entity.Set<IList<byte>>("EntityData", ms.ToArray());
                t.Start();
                storage.SetEntity(entity);
                t.Commit();
            }
            OtherData.Built = false;

            Assert.Empty(StorableDataHelper<MappedBrarerioMaterialDictionary>.Read(doc));
            Assert.False(OtherData.Built);
        }
    }
}
