/*
 * Applies the resources dialog's common settings and parameter choice to a fresh project and
 * checks that both read back from the document. It then stores a material mapping and runs
 * AnalysisDataCleaner with two of its candidates. Finally it checks that the mapping is gone and
 * the parameter choice is back to its default.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using Xunit;

namespace BrareRio.Tests.Resources
{
    /// <summary>Job 1: the project resources dialog's choices applied, and the purge it offers.</summary>
    public class ProjectResourcesTests
    {
        private static Document NewDocument() => new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);

        [Fact]
        public void TheChosenProjectParametersAreCreatedAndThePurgeRemovesThemWithTheMappings()
        {
            Document doc = NewDocument();
            var wall = new Element { Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls) };
            doc.AddElement(wall);

            // the common settings and parameter choice of the resources dialog, applied as the command does on OK
            var common = new FeaxProjectCommonSettings();
            // A fresh document holds no stored settings, so the read reports false; after
            // WriteToDocument the same read reports true.
            Assert.False(common.ReadFromDocument(doc));
            common.BrarerioWorkingDirectoryOverride = "/work/frame";
            var choice = new ProjectParameterChoice(doc);
            Assert.False(choice.UsePrimaryGroup);
            choice.UsePrimaryGroup = true;
            // Changing the group flag is tracked, so the choice reports a pending change.
            Assert.True(choice.AnyPropertyChanged);
            common.WriteToDocument(doc);
            choice.WriteToDocument(doc);
            Assert.True(new ProjectParameterChoice(doc).UsePrimaryGroup);
            var read = new FeaxProjectCommonSettings();
            Assert.True(read.ReadFromDocument(doc));
            Assert.Equal("/work/frame", read.BrarerioWorkingDirectoryOverride);

            var map = new MappedBrarerioMaterialDictionary();
            map.AddMapping("C30/37", 1);
            Assert.NotEqual(ElementId.InvalidElementId, StorableDataHelper<MappedBrarerioMaterialDictionary>.Write(doc, map));

            // the purge the user marks in the dialog: database data (1) and project parameters (8)
            var cleaner = new AnalysisDataCleaner(doc);
            // The candidates are numbered with powers of two, 1, 2, 4 and 8; the purge below
            // selects 1 and 8.
            Assert.Equal(new[] { 1, 2, 4, 8 }, cleaner.GetCandidates().Select(c => c.Number));
            Assert.True(cleaner.PerformCleaning(new List<int> { 1, 8 }));

            Assert.Empty(StorableDataHelper<MappedBrarerioMaterialDictionary>.Read(doc) ?? new List<MappedBrarerioMaterialDictionary>());
            // After project parameters are purged, a new choice read from the document has
            // UsePrimaryGroup back at false.
            Assert.False(new ProjectParameterChoice(doc).UsePrimaryGroup);
        }
    }
}
