/*
 * Checks native start-up through NativeCdb. BaseCppInitializer sets control-table entry 1032, and
 * BrarerioInteropService reads the language from entry 102. DllInitializer records the log file
 * and metrics product in NativeCdb.Services, and its matching stop calls clear them one at a time.
 */
using BrareRio.Revit;
using Xunit;

namespace BrareRio.Tests.Core004
{
    public class StartUpTests
    {
        [Fact]
        public void TheInitializerSetsTheEngineWindowModeAndTheInteropServiceReadsTheLanguage()
        {
            new BrareRio.BaseCppInitializer().onAssemblyLoaded(null);
            Assert.Equal(2, NativeCdb.ControlTable.elbenor_get_ctrl(1032));

            // The language value is saved first and written back at the end, so the change to 1
            // does not carry into other tests.
            int language = NativeCdb.ControlTable.elbenor_get_ctrl(102);
            NativeCdb.ControlTable.elbenor_put_ctrl(102, 1);
            Assert.Equal(1, BrarerioInteropService.getGeneralLanguage());
            NativeCdb.ControlTable.elbenor_put_ctrl(102, language);
        }

        [Fact]
        public void TheNativeServicesStartedAtStartUpAreStoppedAtClosing()
        {
            Assert.True(BrareRio.DllInitializer.InitElbenorDll("elbenor.log"));
            BrareRio.DllInitializer.InitMetrics("revit_rxa");
            Assert.Equal("revit_rxa", NativeCdb.Services.MetricsProduct);

            // Stopping metrics leaves the log file set, so the two services stop independently of
            // each other.
            BrareRio.DllInitializer.StopMetrics();
            Assert.Null(NativeCdb.Services.MetricsProduct);
            Assert.Equal("elbenor.log", NativeCdb.Services.LogFile);

            BrareRio.DllInitializer.StopLogging();
            Assert.Null(NativeCdb.Services.LogFile);
        }
    }
}
