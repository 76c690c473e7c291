/*
 * Checks DBUtils behaviour on a Revit document. Stored binary data whose bytes come from an
 * unrelated class is refused without building that class, both through StorableDataHelper's
 * DataStorage entities and through an element's dictionary entry. A wall found two links deep
 * keeps both link instances on its path. SectionViewEdgeFilter passes a crossing edge only inside
 * the crop box. OtherData's static flag, set by its OnDeserialized callback, shows whether a read
 * built an object, so each read test clears it after writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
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
            /// <summary>
            /// The flag is static so it outlives the deserialized object and can be checked after
            /// the read returns.
            /// </summary>
            public static bool Built;

            /// <summary>
            /// The formatter calls this only after it has built an OtherData, so a true flag means
            /// an instance was made.
            /// </summary>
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
            // Write records the storage element's id and the schema GUID on the mapping through
            // IStorableData, and the next lines use both to find the entity.
            StorableDataHelper<MappedBrarerioMaterialDictionary>.Write(doc, map);

            // the material mapping's entity now holds the bytes another class wrote
            var storage = (DataStorage)doc.GetElement(new ElementId(((IStorableData)map).ElementId));
            Entity entity = storage.GetEntity(Schema.Lookup(((IStorableData)map).SchemaGUID));
            using (var ms = new MemoryStream())
            using (var t = new Autodesk.Revit.DB.Transaction(doc, "Other data"))
            {
                new BinaryFormatter().Serialize(ms, new OtherData());
                // The entity's byte field now holds an OtherData graph instead of a mapping.
                entity.Set<IList<byte>>("EntityData", ms.ToArray());
                t.Start();
                storage.SetEntity(entity);
                t.Commit();
            }
            // The flag is cleared after the write so that only the read below can set it.
            OtherData.Built = false;

            // An empty result alone could mean a failed read, so the flag check shows the refusal
            // came before any OtherData was built.
            Assert.Empty(StorableDataHelper<MappedBrarerioMaterialDictionary>.Read(doc));
            Assert.False(OtherData.Built);
        }

        [Fact]
        public void ReadingAnElementsStoredSupplementBuildsNoObjectOfAClassTheSupplementDoesNotHold()
        {
            Document doc = CoreModel.NewDocument();
            LoadCombination combination;
            using (var t = new Autodesk.Revit.DB.Transaction(doc, "Other data"))
            {
                t.Start();
                combination = LoadCombination.Create(doc, "1", LoadCombinationType.Combination, LoadCombinationState.Ultimate);
                // the combination's supplement entry holds the bytes another class wrote
                new ElementDictionaryAccess(combination).serializeToDictionary(LoadCombinationSupplement.Key, new OtherData());
                t.Commit();
            }
            OtherData.Built = false;

            // The entry holds OtherData bytes under the supplement's key, so the typed read
            // returns false.
            Assert.False(new ElementDictionaryAccess(combination).deserializeFromDictionary(LoadCombinationSupplement.Key, out LoadCombinationSupplement supplement));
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

            // The collector lambda runs for each document reached through the links.
            HashSet<ElementIdentifier> ids = Filtering.getElementsIncludingLinkedProjects(host,
                d => new FilteredElementCollector(d).OfClass(typeof(Wall)).ToElements());

            ElementIdentifier id = Assert.Single(ids);
            Assert.Equal(wall.UniqueId, id.ElementUniqueId);
            // The links are listed from the outermost, linkA in the host, to linkB.
            Assert.Equal(new[] { linkA.UniqueId, linkB.UniqueId }, id.LinkUniqueIds);
        }

        [Fact]
        public void ASectionEdgeCrossingTheElementsEdgesInTheViewPlanePassesOnlyInsideTheCropBox()
        {
            // the section plane is x = 0, its crop box spans y and z from 0 to 1
            var view = new ViewSection { ViewDirection = XYZ.BasisX, Origin = XYZ.Zero, CropBoxActive = true };
            view.CropBox = new BoundingBoxXYZ { Min = new XYZ(-0.5, 0, 0), Max = new XYZ(0.5, 1, 1) };
            // a box from x = 0 to 2 whose edges (given here, as its maker does) include the four of
            // its face at x = 0, which lie in the plane
            var profile = CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(new XYZ(0, 0, 0), new XYZ(2, 0, 0)),
                Line.CreateBound(new XYZ(2, 0, 0), new XYZ(2, 1, 0)),
                Line.CreateBound(new XYZ(2, 1, 0), new XYZ(0, 1, 0)),
                Line.CreateBound(new XYZ(0, 1, 0), new XYZ(0, 0, 0)),
            });
            // The extrusion gives a box from 0 to 2 in x and from 0 to 1 in y and z.
            Solid box = GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { profile }, XYZ.BasisZ, 1);
            var corners = new[] { new XYZ(0, 0, 0), new XYZ(0, 1, 0), new XYZ(0, 1, 1), new XYZ(0, 0, 1) };
            // The (i + 1) % 4 index closes the square, joining the last corner back to the first.
            for (int i = 0; i < 4; i++)
                box.Edges.Append(new Edge(Line.CreateBound(corners[i], corners[(i + 1) % 4])));
            // This extra edge runs along x, perpendicular to the section plane.
            box.Edges.Append(new Edge(Line.CreateBound(new XYZ(0, 0, 0), new XYZ(2, 0, 0))));
            var wall = new Wall();
            wall.GeometryObjects.Add(box);
            var filter = new SectionViewEdgeFilter(view);
            filter.setElement(wall);

            // two vertical edges whose projections cross the box's edges in the plane
            Assert.True(filter.passesFilter(new Edge(Line.CreateBound(new XYZ(0.2, 0.5, -5), new XYZ(0.2, 0.5, 5)))));
            // At y 5 the edge lies outside that range, so it fails.
            Assert.False(filter.passesFilter(new Edge(Line.CreateBound(new XYZ(0.2, 5, -5), new XYZ(0.2, 5, 5)))));
        }
    }
}
