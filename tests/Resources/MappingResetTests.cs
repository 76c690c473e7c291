/*
 * Exercises the data that the section and action mapping commands keep, and how their reset
 * removes it. The first test writes two identical sections to a temporary CDB, only one of them
 * tagged with the originating system FEAX, then deletes by that tag. The second test maps a load
 * nature to a CDB action and stores the mapping in the document. It then removes both the action
 * and the stored dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis;
using BrareRio.Analysis.Data;
using BrareRio.DB;
using BrareRio.DBUtils;
using Xunit;

namespace BrareRio.Tests.Resources
{
    /// <summary>Jobs 7 and 8: what the section and action mapping commands store and reset.</summary>
    public class MappingResetTests
    {
        private static Document NewDocument() => new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);

        [Fact]
        public void AResetOfTheSectionMappingDeletesOnlyTheSectionsTheExportDefined()
        {
            // A unique temporary file name keeps separate runs from opening the same database.
            string path = Path.Combine(Path.GetTempPath(), "sections_" + Guid.NewGuid().ToString("N") + ".cdb");
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(path));
                var section = new CrossSectionRectangular { Width = 0.3, Height = 0.5, Designation = "R 30/50" };
                // the export's section factory writes with OriginatingSystem "FEAX"
                using (var feax = new CrossSectionWriter(cdb.Index) { OriginatingSystem = "FEAX" })
                    Assert.True(feax.CreateSectionCdb(1, section));
                // Section 2 is written without an OriginatingSystem, so it must survive the delete
                // by system.
                using (var user = new CrossSectionWriter(cdb.Index))
                    Assert.True(user.CreateSectionCdb(2, section));

                // The return value counts the deleted sections; only section 1 carries FEAX, so it
                // is 1.
                Assert.Equal(1, CrossSectionHelper.DeleteSectionsDefinedBySystem(cdb.Index, "FEAX", null));

                using (var reader = new CrossSectionReader(cdb.Index))
                {
                    // ReadSection returns null for a section number no longer in the database.
                    Assert.Null(reader.ReadSection(1));
                    Assert.NotNull(reader.ReadSection(2));
                }
            }
        }

        [Fact]
        public void TheActionMappingIsStoredAndAResetDeletesTheMappedAction()
        {
            Document doc = NewDocument();
            LoadNature nature;
            using (var t = new Autodesk.Revit.DB.Transaction(doc, "natures"))
            {
                t.Start();
                nature = LoadNature.Create(doc, "Dead");
                t.Commit();
            }
            string path = Path.Combine(Path.GetTempPath(), "actions_" + Guid.NewGuid().ToString("N") + ".cdb");
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(path));
                // Action G is created first so that the reset below has an action to delete.
                Assert.True(CdbActionHelper.createDefaultActionFromName(cdb, "G"));

                // the dialog rows stored as the command does on OK
                var mapping = new MappedBrarerioLoadNatureDictionary();
                mapping.AddMapping(nature, "G");
                // Read yields a collection of stored dictionaries, and Single checks that the
                // write left exactly one.
                Assert.True(StorableDataHelper<MappedBrarerioLoadNatureDictionary>.WriteConditionally(doc, mapping));
                MappedBrarerioLoadNatureDictionary stored = StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Read(doc).Single();
                Assert.Equal("G", stored.GetMappedBrarerioAction(nature));

                // reset: the mapped actions leave the database, the dictionary the document
                Assert.True(CdbActionHelper.deleteAction(cdb, stored.GetMappedBrarerioAction(nature)));
                Assert.True(StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Delete(doc, stored));
                Assert.DoesNotContain(CdbActionHelper.getActions(cdb), a => a.Id == "G");
                // The coalesce to an empty list covers Read returning null when nothing is stored.
                Assert.Empty(StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Read(doc) ?? new List<MappedBrarerioLoadNatureDictionary>());
            }
        }
    }
}
