using System;
using System.IO;
using Autodesk.Revit.DB;
using BrareRio.DB;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>Job 2: the project settings the command stores in the document and reads back.</summary>
    public class SettingsTests
    {
        [Fact]
        public void ProjectSettingsAreStoredOnlyWhenChangedAndReadBack()
        {
            var doc = new Document();
            var settings = new FeaxProjectCommonSettings();
            Assert.False(settings.ReadFromDocument(doc));

            settings.BrarerioWorkingDirectoryOverride = "/work/frame";
            using (var t = new Autodesk.Revit.DB.Transaction(doc, "settings"))
            {
                t.Start();
                Assert.True(settings.WriteToDocumentConditionally(doc));
                Assert.False(settings.WriteToDocumentConditionally(doc));
                t.Commit();
            }

            var read = new FeaxProjectCommonSettings();
            Assert.True(read.ReadFromDocument(doc));
            Assert.Equal("/work/frame", read.BrarerioWorkingDirectoryOverride);
        }
        [Fact]
        public void ADatabaseIsInitializedWithTheDesignCodeAndSystemAndReadBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "settings_" + Guid.NewGuid().ToString("N") + ".cdb");
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(path));
                var init = new BrarerioCdbInitializer(cdb);
                Assert.False(init.HasSystemInfo());
                Assert.Equal(DesignCodeCountry.CountryUnknown, DesignCodeProvider.Create(cdb).Country);

                Assert.True(init.Initialize(DesignCodeProvider.Create(DesignCodeCountry.Germany), GravityDirectionEnum.AxisZ, "Frame", 1000));
                Assert.True(init.HasSystemInfo());
                Assert.Equal("DIN EN1992-2004", DesignCodeProvider.Create(cdb).ReadableName);
                var system = new BrarerioSystem(cdb);
                Assert.Equal("Frame", system.SystemName);
                Assert.Equal(1000, system.GroupDivisor);
                Assert.True(system.GravityDirection.IsAlmostEqualTo(XYZ.BasisZ));

                // switching the code (as the settings command does) keeps title and divisor
                Assert.True(init.Initialize(DesignCodeProvider.Create(DesignCodeCountry.US_ACI_318_14), GravityDirectionEnum.AxisY));
                system = new BrarerioSystem(cdb);
                Assert.Equal(DesignCodeCountry.US_ACI_318_14, DesignCodeProvider.Create(cdb).Country);
                Assert.Equal("Frame", system.SystemName);
                Assert.True(system.GravityDirection.IsAlmostEqualTo(XYZ.BasisY));
            }
        }
    }
}
