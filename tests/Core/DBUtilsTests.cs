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

        [Fact]
        public void AnElementOfALinkNestedInALinkWithoutMatchesKeepsBothLinksOnItsPath()
        {
            // the host links A, A has no walls and links B, B has one wall
            var host = new Document();
            var docA = new Document();
            var docB = new Document();
            var wall = new Wall();
            docB.AddElement(wall);
            var linkB = new RevitLinkInstance { LinkDocument = docB };
            docA.AddElement(linkB);
            var linkA = new RevitLinkInstance { LinkDocument = docA };
            host.AddElement(linkA);

            HashSet<ElementIdentifier> ids = Filtering.getElementsIncludingLinkedProjects(host,
                d => new FilteredElementCollector(d).OfClass(typeof(Wall)).ToElements());

            ElementIdentifier id = Assert.Single(ids);
            Assert.Equal(wall.UniqueId, id.ElementUniqueId);
            Assert.Equal(new[] { linkA.UniqueId, linkB.UniqueId }, id.LinkUniqueIds);
        }
    }
}
