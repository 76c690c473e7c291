using System;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Import;
using Xunit;

namespace BrareRio.Tests.Import
{
    public class LoadCasesManagerTests
    {
        /// <summary>
        /// The Revit category a database load case of the given action is created in (the
        /// stand-in's LoadCase does not keep it, so it is read where the import picks it).
        /// </summary>
        private static LoadCaseCategory CategoryOf(CdbLoadCase.ActionType action)
        {
            Type manager = typeof(ResultsPackageCdb).Assembly.GetType("BrareRio.Analysis.Import.LoadCasesManager");
            object lcManager = Activator.CreateInstance(manager, new Document());
            return (LoadCaseCategory)manager.GetMethod("getCategory", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lcManager, new object[] { action });
        }

        [Fact]
        public void WindAndSnowLoadCasesAreImportedInTheWindAndSnowCategories()
        {
            Assert.Equal(LoadCaseCategory.Wind, CategoryOf(CdbLoadCase.ActionType.ACTION_WIND));
            Assert.Equal(LoadCaseCategory.Snow, CategoryOf(CdbLoadCase.ActionType.ACTION_MAXSNOW));
            Assert.Equal(LoadCaseCategory.Snow, CategoryOf(CdbLoadCase.ActionType.ACTION_SNOW));
        }

        [Fact]
        public void ATemperatureLoadCaseIsImportedInTheTemperatureCategory()
        {
            Assert.Equal(LoadCaseCategory.Temperature, CategoryOf(CdbLoadCase.ActionType.ACTION_TEMPERATURE));
        }
    }
}
