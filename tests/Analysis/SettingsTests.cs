/*
 * Checks how project settings and design codes reach a Revit document and its work database. A
 * working directory override redirects where the next generation writes its .dat file and where
 * the main system's .cdb is looked up. A design code switch removes the stored CDB data and both
 * mappings from the document. FeaxProjectCommonSettings reports a second write of unchanged values
 * as false, and BrarerioCdbInitializer records code, system name, group divisor and gravity
 * direction. The tests that replay command steps keep the commands' order inside one
 * TransactionGroup, so each step sees the state the one before it left.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.DB;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>Job 2: the project settings the command stores in the document and reads back.</summary>
    [Collection("ProgramStandIns")]
    public class SettingsTests
    {
        /// <summary>
        /// ProjectSettingsCmd's steps after its dialog was confirmed with a new working directory
        /// override: the work data kept, the database released, the override stored and the
        /// database of the new place opened and brought up to date.
        /// </summary>
        [Fact]
        public void WithAWorkingDirectoryOverrideTheNextGenerationIsWrittenThere()
        {
            Document doc = SystemGenerateTests.ProjectWithPoint(out View3D view);
            // The returned log is what SystemGenerateTests.Calls parses at the end to see which
            // program was started and with which arguments.
            string log = CommandsAcTests.UseStandIns();
            // The "N" format gives 32 hex digits without hyphens, so every run gets a fresh
            // directory that no earlier run has filled.
            string dir = Path.Combine(Path.GetTempPath(), "override_" + Guid.NewGuid().ToString("N"));
            var settings = new FeaxProjectCommonSettings();
            // Reading first starts from the values the document already holds, so the override is
            // the only value that changes when the settings are written back.
            settings.ReadFromDocument(doc);
            settings.BrarerioWorkingDirectoryOverride = dir;

            using (var tg = new TransactionGroup(doc))
            {
                tg.Start("Store Settings");
                // The work data goes into the document while the old database is still open, and
                // only then is the instance released and its directory cleaned.
                CDBaseIntegration.StoreSdbToCdbDataInDocument(doc);
                BrarerioDB.ReleaseInstance(doc);
                AnalysisDesignUtil.CleanUpProjectDirectory(doc);
                using (var trans = new Autodesk.Revit.DB.Transaction(doc))
                {
                    trans.Start("Store Common Settings");
                    // This returns true because the override differs from what is stored, and it
                    // needs the open transaction around it.
                    Assert.True(settings.WriteToDocumentConditionally(doc));
                    trans.Commit();
                }
                // This runs after the override is committed, so the database it opens is the one
                // at the new place.
                CDBaseIntegration.CheckAndUpdateActiveSdb(doc, false);
                ICdb sdb = BrarerioDB.Instance(doc)?.Work;
                // A new database has no system info yet, so it is initialized once with the German
                // code and Z gravity; an existing one is left as it is.
                if (!CdbHelper.hasSystemInfoData(sdb))
                    Assert.True(new BrarerioCdbInitializer(sdb).Initialize(DesignCodeProvider.Create(DesignCodeCountry.Germany), GravityDirectionEnum.AxisZ));
                // Assimilate merges the inner transactions into one undo step.
                tg.Assimilate();
            }
            string dat = SystemGenerateTests.Generate(doc, view, out bool result);

            // the solver (whose stand-in writes no results) is started there to write its .cdb beside
            // the .dat, where the main system's database is then read
            Assert.True(result);
            Assert.Equal(Path.Combine(dir, "frame", "frame.dat"), dat);
            Assert.Contains("SPT 1001", File.ReadAllText(dat));
            // Single shows that exactly one program was started; its first three arguments are the
            // name, the .dat's folder and the .dat path.
            Assert.Equal(new[] { "sps", Path.GetDirectoryName(dat), dat }, SystemGenerateTests.Calls(log).Single().Take(3));
            Assert.Equal(Path.ChangeExtension(dat, ".cdb"), BrareRio.Application.Instance.MainSystemPathName(doc));
        }

        /// <summary>
        /// ProjectSettingsRXACmd's steps after its dialog was confirmed with another design code and
        /// the switch accepted: the project's CDB data and mappings leave the document in one undo
        /// step, and the work database is initialized with the new code.
        /// </summary>
        [Fact]
        public void ADesignCodeChangeRemovesTheCdbDataAndTheMappingsFromTheDocument()
        {
            Document doc = SystemGenerateTests.ProjectWithPoint(out _);
            ICdb sdb = BrarerioDB.Instance(doc).Work;
            Assert.True(new BrarerioCdbInitializer(sdb).Initialize(DesignCodeProvider.Create(DesignCodeCountry.Germany), GravityDirectionEnum.AxisZ));
            // Storing here puts a CDBaseEntity into the document, so the emptiness checks below
            // prove that the removal took it out.
            Assert.True(CDBaseIntegration.StoreSdbToCdbDataInDocument(doc));
            var materials = new MappedBrarerioMaterialDictionary();
            materials.AddMapping("C30/37", 1);
            // A failed write returns InvalidElementId, so this check makes sure the mapping really
            // exists before it is removed.
            Assert.NotEqual(ElementId.InvalidElementId, StorableDataHelper<MappedBrarerioMaterialDictionary>.Write(doc, materials));
            var sections = new MappedBrarerioSectionDictionary();
            sections.AddMapping("R 30/50", new BrarerioSectionReference { BrarerioSectionNumberStart = 1, BrarerioSectionNumberEnd = 1 });
            Assert.NotEqual(ElementId.InvalidElementId, StorableDataHelper<MappedBrarerioSectionDictionary>.Write(doc, sections));
            Assert.NotEmpty(StorableDataHelper<CDBaseEntity>.Read(doc));

            using (var tg = new TransactionGroup(doc))
            {
                tg.Start("Store Settings");
                Assert.True(CDBaseIntegration.RemoveCdbDataFromDocumentAndSdb(doc));
                // The same work database is reinitialized with the new code inside the group, so
                // removal and reinitialization undo together.
                Assert.True(new BrarerioCdbInitializer(sdb).Initialize(DesignCodeProvider.Create(DesignCodeCountry.US_ACI_318_14), GravityDirectionEnum.AxisZ));
                tg.Assimilate();
            }

            Assert.Empty(StorableDataHelper<CDBaseEntity>.Read(doc));
            Assert.Empty(StorableDataHelper<MappedBrarerioMaterialDictionary>.Read(doc));
            Assert.Empty(StorableDataHelper<MappedBrarerioSectionDictionary>.Read(doc));
            Assert.Equal(DesignCodeCountry.US_ACI_318_14, DesignCodeProvider.Create(sdb).Country);
        }

        [Fact]
        public void ProjectSettingsAreStoredOnlyWhenChangedAndReadBack()
        {
            var doc = new Document();
            var settings = new FeaxProjectCommonSettings();
            // A new document holds no stored settings, so reading reports false.
            Assert.False(settings.ReadFromDocument(doc));

            settings.BrarerioWorkingDirectoryOverride = "/work/frame";
            using (var t = new Autodesk.Revit.DB.Transaction(doc, "settings"))
            {
                t.Start();
                Assert.True(settings.WriteToDocumentConditionally(doc));
                // The values now match what was just written, so nothing is stored again.
                Assert.False(settings.WriteToDocumentConditionally(doc));
                t.Commit();
            }

            // A fresh instance reads from the document rather than from memory.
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
                // An empty database has no code stored, so the provider reports CountryUnknown.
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
