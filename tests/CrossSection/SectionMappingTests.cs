/*
 * Runs the export initializer's mapping steps on a project with two concrete columns, 0.30 and
 * 0.40 in size, and checks the section mapping it stores. There must be one dictionary in the
 * document, with one entry per distinct column section key, each pointing at a different section
 * the database can read. The test then applies rows the way the command stores dialog rows and
 * expects the written dictionary to hold them. A second write of the same data must report no
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis;
using BrareRio.Analysis.Data;
using BrareRio.DB;
using BrareRio.DBUtils;
using Xunit;
using static BrareRio.Tests.Export.ExportModel;

namespace BrareRio.Tests.CrossSection
{
    /// <summary>Job 7: the section mapping table the command prepares for its dialog, and the dialog's rows stored on OK.</summary>
    [Collection("ProgramStandIns")]
    public class SectionMappingTests
    {
        [Fact]
        public void EachColumnSectionIsMappedToADatabaseSectionAndTheRowsChosenInTheDialogAreStored()
        {
            Document doc = NewProject(out _);
            Autodesk.Revit.DB.Material concrete = AddMaterial(doc, "C30/37", StructuralAssetClass.Concrete, 30);
            // The two sizes give two different section keys, which the distinct count below relies
            // on.
            AddColumn(doc, concrete, 0.30, (0, 0), 0, 3);
            AddColumn(doc, concrete, 0.40, (5, 0), 0, 3);

            // as the command joins it before its dialog (the test project set the database up)
            var init = new ExportInitializer(doc);
            ICollection<IExportable> exportables = new StructuralExportablesFactory(doc).createExportables(new MainSystemElementCollector(doc, true, false).collectElements());
            var designelements = new DesignElementExportablesFactory(doc).CreateExportables(exportables);
            init.InitMaterialMappings(exportables);
            // Section mappings are built over the structural exportables together with the design
            // elements made from them.
            Assert.True(init.InitSectionMappings(exportables.Concat(designelements)));

            // Single fails unless exactly one mapping dictionary is stored in the document.
            MappedBrarerioSectionDictionary mappings = StorableDataHelper<MappedBrarerioSectionDictionary>.Read(doc).Single();
            List<string> keys = exportables.OfType<BrareRio.Analysis.Exportables.StructuralLine>().Select(l => l.GetUniqueSectionKey()).ToList();
            Assert.Equal(2, keys.Distinct().Count());
            using (var reader = new CrossSectionReader(BrarerioDB.Instance(doc).Work.Index))
            {
                // The reader works on the database's work index and is disposed after the checks;
                // each start number must name a readable section.
                Assert.All(keys, k => Assert.NotNull(reader.ReadSection(mappings[k].BrarerioSectionNumberStart)));
                Assert.NotEqual(mappings[keys[0]].BrarerioSectionNumberStart, mappings[keys[1]].BrarerioSectionNumberStart);
            }

            // the dialog's rows on OK, stored as the command stores them: the second column takes
            // the first one's section, a negative end number becomes 0
            var rows = new Dictionary<string, (int start, int end)>
            {
                [keys[0]] = (mappings[keys[0]].BrarerioSectionNumberStart, mappings[keys[0]].BrarerioSectionNumberEnd),
                [keys[1]] = (mappings[keys[0]].BrarerioSectionNumberStart, -3),
            };
            foreach (var row in rows)
                mappings.AddMapping(row.Key, new BrarerioSectionReference { BrarerioSectionNumberStart = Math.Max(0, row.Value.start), BrarerioSectionNumberEnd = Math.Max(0, row.Value.end) });
            // WriteConditionally reports true when the dictionary differs from what is stored, and
            // false when writing the stored data again changes nothing.
            Assert.True(StorableDataHelper<MappedBrarerioSectionDictionary>.WriteConditionally(doc, mappings));

            MappedBrarerioSectionDictionary stored = StorableDataHelper<MappedBrarerioSectionDictionary>.Read(doc).Single();
            Assert.Equal(stored[keys[0]].BrarerioSectionNumberStart, stored[keys[1]].BrarerioSectionNumberStart);
            Assert.Equal(0, stored[keys[1]].BrarerioSectionNumberEnd);
            Assert.False(StorableDataHelper<MappedBrarerioSectionDictionary>.WriteConditionally(doc, stored));
        }
    }
}
