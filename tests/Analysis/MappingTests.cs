using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>Job 6: the material mapping the command stores in the document and reads back.</summary>
    public class MappingTests
    {
        private static bool Write(Document doc, MappedBrarerioMaterialDictionary map)
        {
            // as the command does: the helper's own transactions inside a group
            using (var g = new TransactionGroup(doc))
            {
                g.Start("Configure Mapping of Materials");
                bool written = StorableDataHelper<MappedBrarerioMaterialDictionary>.WriteConditionally(doc, map);
                g.Commit();
                return written;
            }
        }

        [Fact]
        public void TheMaterialMappingIsStoredInTheDocumentAndRebuiltFromTheDialogRows()
        {
            var doc = new Document();
            var map = new MappedBrarerioMaterialDictionary();
            map.AddMapping("C30/37", 1);
            map.AddMapping("S235", 2);
            map.ReinforcementMaterial = new KeyValuePair<string, int>("B500B", 3);
            Assert.True(Write(doc, map));

            MappedBrarerioMaterialDictionary stored = StorableDataHelper<MappedBrarerioMaterialDictionary>.Read(doc).Single();
            Assert.Equal(1, stored["C30/37"]);
            Assert.Equal(2, stored["S235"]);
            Assert.Equal(new KeyValuePair<string, int>("B500B", 3), stored.ReinforcementMaterial);

            // as the command does with the dialog rows: clear, then map again
            stored.ClearMappings();
            stored.AddMapping("C30/37", 4);
            Assert.Equal("B500B", stored.ReinforcementMaterial.Key);
            Assert.True(Write(doc, stored));
            Assert.False(Write(doc, stored)); // unchanged: nothing written

            MappedBrarerioMaterialDictionary again = StorableDataHelper<MappedBrarerioMaterialDictionary>.Read(doc).Single();
            Assert.Equal(4, again["C30/37"]);
            Assert.False(again.ContainsKey("S235"));
        }
    }
}
