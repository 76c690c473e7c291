// Members of DllInitializer that its callers use and the first commit lacks: written from the callers; they start the native library's services.
namespace BrareRio
{
    public partial class DllInitializer
    {
        /// <summary>Starts the native library's logging into the given file (empty: its default log).</summary>
        public static bool InitElbenorDll(string logFile)
        {
            NativeCdb.Services.StartLogging(logFile ?? string.Empty);
            return true;
        }

        /// <summary>Starts the usage metrics for the named product; StopMetrics ends them.</summary>
        public static void InitMetrics(string product)
        {
            NativeCdb.Services.StartMetrics(product);
        }

        /// <summary>Makes the units of the open CDB with this index the current units of the native library.</summary>
        public static void InitUnitContext(int cdbIndex)
        {
            NativeCdb.Services.InitUnitContext(cdbIndex);
        }
    }
}
