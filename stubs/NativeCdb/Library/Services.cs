// Stand-in for the logging and usage-metrics services of the maker's native library (started by DllInitializer, stopped through the glue's us()/up()): not the maker's code, written from the callers; it keeps their state and sends nothing.
namespace NativeCdb
{
    public static class Services
    {
        /// <summary>Product name the metrics were started for; null while stopped.</summary>
        public static string MetricsProduct { get; private set; }

        /// <summary>Log file name of the native library's logging; null while stopped.</summary>
        public static string LogFile { get; private set; }

        /// <summary>Index of the CDB whose units are current; 0 until one is set.</summary>
        public static int UnitContextCdb { get; private set; }

        public static void InitUnitContext(int cdbIndex)
        {
            UnitContextCdb = cdbIndex;
        }

        public static void StartLogging(string logFile)
        {
            LogFile = logFile;
        }

        public static void StartMetrics(string product)
        {
            MetricsProduct = product;
        }

        /// <summary>Stops the logging (the glue's us()).</summary>
        public static void us()
        {
            LogFile = null;
        }

        /// <summary>Stops the metrics (the glue's up()).</summary>
        public static void up()
        {
            MetricsProduct = null;
        }
    }
}
