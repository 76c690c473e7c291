// Stand-in for the licence token service the licence manager uses (local time-limited tokens):
// written from the callers (AnalysisCommand, AssemblyRunmodeProvider). Like the other licence
// stand-ins it always refuses: no token is ever issued or valid.
namespace BrareRio.Revit
{
    public static class LicenseManagerToken
    {
        /// <summary>True when a valid local token for the licence exists: never, with this stand-in.</summary>
        public static bool VerifyToken(string license)
        {
            return false;
        }

        /// <summary>Asks for a token valid for the given days: the stand-in issues none.</summary>
        public static bool UpdateToken(int days, LicenseManagerBrareRio.LicenseTypeEnum licenseType)
        {
            return false;
        }

        /// <summary>Asks for a basic token valid for the given days: the stand-in issues none.</summary>
        public static bool UpdateBasicToken(int days, LicenseManagerBrareRio.LicenseTypeEnum licenseType)
        {
            return false;
        }
    }
}
