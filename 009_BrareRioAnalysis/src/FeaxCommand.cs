/*
 * Lets analysis commands run only after a successful licence login, building a localized error
 * message on failure and logging the licence manager's debug text either way.
 */
using BrareRio.Revit;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Base for analysis commands; the licence check picks the RXA or ELBENOR+ licence by edition.
    /// </summary>
    public abstract class FeaxCommand : ExternalCommandBase
    {
        protected override bool checkLicense(ref string message)
        {
            var licenseManager = LicenseManagerBrareRio.Instance;
            var licenseType    = Application.Instance.IsRxa ? "RXA" : "ELBENOR+";
            // Only LOGIN_OK counts as licensed; any other status fails, and login may fill message
            // with its own reason.
            bool isLicensed    = licenseManager.login( licenseType, ref message ) == LicenseManagerBrareRio.LicenseStatus.LOGIN_OK;

            if ( !isLicensed )
            {
                // The localized template receives the edition word, and the login's reason follows
                // after a colon.
                message = string.Format( LocalResources.Instance.GetString("FEAX_ERROR_LICENSING_FAILED"), Application.Instance.IsRxa ? "standalone" : "extended" ) + ": " + message;
                Application.Instance.logError( licenseManager.DebugMessage );
            }
            else
            {
                Application.Instance.logDebug( licenseManager.DebugMessage );
            }

            return isLicensed;
        }
    }
}
