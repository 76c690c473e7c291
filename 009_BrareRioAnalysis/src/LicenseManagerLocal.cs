/*
 * Checks licenses through the shared LicenseManagerBrareRio instance. CheckLicense logs in with a
 * license string and, on failure, prefixes the manager's message with a localized error naming
 * standalone or extended mode, then logs the debug text. The one-argument overload also shows that
 * message in an error box. LicenseExists queries existence, switching mode temporarily in RXA
 * setups. The basic and design checks pass fixed strings.
 */
using System;

namespace BrareRio.Analysis
{
public static class LicenseManagerLocal
{
    public static bool CheckLicense(string licenses, ref string message) {
        BrareRio.Revit.LicenseManagerBrareRio lm = BrareRio.Revit.LicenseManagerBrareRio.Instance;
        BrareRio.Revit.LicenseManagerBrareRio.LicenseStatus lican = lm.login(licenses, ref message);
        if ( lican == BrareRio.Revit.LicenseManagerBrareRio.LicenseStatus.LICENSE_OK ) {
            return true;
        }
        // The message already holds the manager's text from login; it is kept after the colon.
        message = string.Format(LocalResources.Instance.GetString("FEAX_ERROR_LICENSING_FAILED"),
                                BrareRio.Application.Instance.IsRxa ? "standalone" : "extended") + ": " + message;
        Application.Instance.logError(lm.DebugMessage);
        return false;
    }

    public static bool LicenseExists(string licenses) {
        BrareRio.Revit.LicenseManagerBrareRio lm = BrareRio.Revit.LicenseManagerBrareRio.Instance;
        BrareRio.Revit.LicenseManagerBrareRio.LicenseMode mode = lm.getLicenseMode();
        try {
            if ( BrareRio.Application.Instance.IsRxa ) {
                lm.setLicenseMode(BrareRio.Revit.LicenseManagerBrareRio.LicenseMode.LM_SOFIDES);
            }
            bool exi = lm.exist(licenses);
            return exi;
        } catch (System.Exception) {
            return false;
        } finally {
            // Runs on every path, including exceptions, so the previous mode is always restored.
            lm.setLicenseMode(mode);
        }
    }

    public static bool CheckLicense(string licenses) {
        var message = string.Empty;
        var success = CheckLicense(licenses, ref message);
        if (!success) {
            MessageBox.error(message);
        }
        return success;
    }
    public static bool CheckBasicLicense()
    {
        BrareRio.Revit.LicenseManagerBrareRio lm = BrareRio.Revit.LicenseManagerBrareRio.Instance;
        string message = string.Empty;
        // Unlike CheckLicense, a failure here shows no message box and returns no message; only
        // the debug text is logged.
        if (lm.login("GENF", ref message) != BrareRio.Revit.LicenseManagerBrareRio.LicenseStatus.LICENSE_OK) {
            Application.Instance.logError(lm.DebugMessage);
            return false;
        }
        return true;
    }

    public static bool CheckDesignLicense()
    {
        return CheckLicense("RXA ;ELBENOR+");
    }
}
}
