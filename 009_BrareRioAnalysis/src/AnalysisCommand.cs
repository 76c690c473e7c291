/*
 * Runs a local license check before an analysis command and returns its result. When that check
 * passes in RXA mode and the "RXA " token does not verify, the token is renewed from the current
 * license type and the renewal is logged.
 */
using BrareRio.Revit;

using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    public abstract class AnalysisCommand : BrareRio.ExternalCommandBase
    {
        protected override bool checkLicense(ref string message) {
            bool retc = LicenseManagerLocal.CheckLicense("RXA ;ELBENOR+", ref message);
            if(retc && Application.Instance.IsRxa) {
                if(!LicenseManagerToken.VerifyToken("RXA ")) {
                    LicenseManagerBrareRio lm = LicenseManagerBrareRio.Instance;
                    LicenseManagerToken.UpdateToken(1, lm.getLicenseType());
                    Application.Instance.logMessage("AnalysisCommand: renewing local token");
                }
            }
            // Token renewal never changes the result; only the local license check decides it.
            return retc;
        }
    }
}
