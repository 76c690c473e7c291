/*
 * Static entry points: the parameterless initializer forwards an empty string to its overload, and
 * each Stop method makes one Module1 call.
 */
namespace BrareRio
{
    public partial class DllInitializer
    {
        public static bool InitElbenorDll()
        {
            return InitElbenorDll(string.Empty);
        }

        public static void StopLogging()
        {
            Module1.us();
        }

        public static void StopMetrics()
        {
            Module1.up();
        }
    }
}
