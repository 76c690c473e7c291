using System;
using BrareRio.Revit;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Licence check of the Dynamo nodes, which run outside the add-in's commands: it logs into the
    /// analysis licences the commands ask for. A refusal throws, and the nodes' callers recognise it
    /// by the text "Unable to acquire license".
    /// </summary>
    public static class LicenseHandler
    {
        public static void InitLicense()
        {
            string message = string.Empty;
            LicenseManagerBrareRio lm = LicenseManagerBrareRio.Instance;
            if (lm.login("RXA ;ELBENOR+", ref message) != LicenseManagerBrareRio.LicenseStatus.LICENSE_OK)
            {
                throw new Exception("Unable to acquire license: " + message);
            }
        }
    }
}
