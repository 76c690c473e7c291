/*
 * Chooses between the "RXA" and "FEAX" run modes from license checks, a stored configuration value
 * and whether an installation folder exists, then sets the license manager's mode and refreshes a
 * license token to match. Both methods catch every exception, log it as critical, assert, and
 * return "RXA". CheckRunmode decides from licenses and configuration alone. CheckRunmode_obsolete
 * also checks a store entitlement for the Revit login user and can ask the user through a dialog,
 * storing the answer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.ApplicationServices;
using Microsoft.Win32;
using BrareRio.Analysis.UI;
using BrareRio.Revit;


namespace BrareRio.Analysis {
	public static class AssemblyRunmodeProvider {
		public static string CheckRunmode ( Autodesk.Revit.ApplicationServices.Application rvtApp ) {

			// "RXA" is set up front so that every path, including the catch block, returns a valid
			// mode.
			string runmode = "RXA";

			try {
				var lm = LicenseManagerBrareRio.Instance;
				lm.setLicenseMode ( LicenseManagerBrareRio.LicenseMode.Modify );
				var hasRXA = lm.exist ("RXA ");
				var hasFEA = lm.exist ("ELBENOR+");
				LicenseManagerBrareRio.LicenseTypeEnum licType = LicenseManagerBrareRio.LicenseTypeEnum.None;
				// licType stays None unless the login returns VALID; it is then passed to
				// whichever token update runs below.
				if (lm.login ( "GENF" ) == LicenseManagerBrareRio.LicenseStatus.VALID ) {
					licType = lm.getLicenseType ();
				}
				var stringValue = Registry.readBrarerioConfigurationKey (ResourceProvider.RevitAddin.RXA, "RXA");
				// A stored "1" blocks FEAX even when the installation and the "ELBENOR+" license are
				// present. A missing value counts as not set.
				bool configSayFEA = stringValue?.Equals ( "1" ) ?? false;
				var fea_exists = Directory.Exists ( FEAEnvironment.GetBrarerioAnalysisInstallationPath () );
				// FEAX needs all three conditions: the installation folder, the "ELBENOR+" license and
				// no "1" in the configuration.
				if ( fea_exists && hasFEA && !configSayFEA ) {
					runmode = "FEAX";
					// Both licensed branches leave the manager in Modify mode. Only the last
					// branch, with neither the "RXA " nor the "ELBENOR+" license, drops to Basic.
					// Example: folder present, "ELBENOR+" present, config "1" gives "RXA" in
					// Modify mode with a refreshed token.
					lm.setLicenseMode ( LicenseManagerBrareRio.LicenseMode.Modify );
				} else if ( hasRXA || hasFEA ) {
					runmode = "RXA";
					lm.setLicenseMode ( LicenseManagerBrareRio.LicenseMode.Modify );
					// The token is refreshed with a count of 1 and the login's license type. The
					// basic branch calls UpdateBasicToken with the same arguments.
					LicenseManagerToken.UpdateToken ( 1, licType );
				} else {
					runmode = "RXA";
					lm.setLicenseMode ( LicenseManagerBrareRio.LicenseMode.Basic );
					LicenseManagerToken.UpdateBasicToken ( 1, licType );
				}

				Application.Instance.logMessage ( "AssemblyRunmodeProvider: activated runmode " + runmode );
			} catch ( Exception e ) {
				// Any failure in the license manager, the registry read or the folder check ends
				// up here, so initialisation never throws to the caller.
				Application.Instance.logCritical ( "Init Runmode threw an exception!", e );
				BrareRio.Debug.rvt_assert ( false, "Exception in CheckRunmodeSituation: " + e.Message +
					"\nInner Exception: " + ( e.InnerException?.Message ?? "Not Available" ) );
				runmode = "RXA";
			}
			return runmode;
		}

        /// <summary>
        /// Here the stored "RXA" value works the other way round from CheckRunmode: "0" selects
        /// FEAX, any other non-blank value selects RXA, and only a blank or missing value lets the
        /// licenses decide.
        /// </summary>
        public static string CheckRunmode_obsolete(Autodesk.Revit.ApplicationServices.Application rvtApp) {
            string producCode = "<APPSTORE_PRODUCT_CODE>";

            string runmode = String.Empty;
            try {
                var lm = LicenseManagerBrareRio.Instance;
                lm.setLicenseMode(LicenseManagerBrareRio.LicenseMode.Modify);
                var asec = new AppstoreEntitlement();
                var hasFEA = lm.exist("ELBENOR+");
                var hasRXA = lm.exist("RXA");
                var hasADSK = asec.UserHasEntitlement(producCode, rvtApp.LoginUserId);
                string txt = (hasFEA ? "ELBENOR+" : "") + (hasRXA ? " RXA" : "") + (hasADSK ? " ADSK" : "");
                Application.Instance.logDebug("AssemblyRunmodeProvider: Found Licenses for: " + txt);
                var configValue = Registry.readBrarerioConfigurationKey(ResourceProvider.RevitAddin.RXA, "RXA");
                if ( String.IsNullOrWhiteSpace ( configValue ) ) {
                    // When both "ELBENOR+" and either RXA or the entitlement are present, the user
                    // picks in a dialog that opens with RXA ticked. The answer is stored only if
                    // the dialog is confirmed with DoNotAskMeAgain set, as "1" for RXA or "0" for
                    // FEAX, so later starts skip the dialog.
                    if (hasFEA && (hasRXA | hasADSK)) {
                        AddInLicensingData addInLicensingData = new AddInLicensingData() {
                            IsFEAlicenseAvailable = true,
                            IsRXAlicenseAvailable = true,
                            IsRXA = true, // Meaning Perform Analysis in Revit [RXA], if unchecked it's [FEA]
                            DoNotAskMeAgain = false // User will be asked on the next start as well
                        };
                        AddInLicensingDlg wndAlternativeSelector =
                        new AddInLicensingDlg(addInLicensingData, true);
                        Process currentProcess = Process.GetCurrentProcess();
                        // Sets the dialog's owner to Revit's main window handle, or IntPtr.Zero if
                        // there is no process object.
                        WindowInteropHelper ownerHelper = new WindowInteropHelper(wndAlternativeSelector) {
                            Owner = currentProcess != null ? currentProcess.MainWindowHandle : IntPtr.Zero
                        };

                        if (wndAlternativeSelector.ShowDialog() == true && addInLicensingData.DoNotAskMeAgain == true)
                        {
                            ResourceProvider.RevitAddin provider = ResourceProvider.RevitAddin.RXA;
                            Registry.writeBrarerioConfigurationKey(provider, "RXA",
                                addInLicensingData.IsRXA ? "1" : "0");
                        }
                        // runmode is read from IsRXA whether or not the dialog was confirmed.
                        runmode = (addInLicensingData.IsRXA ? "RXA" : "FEAX");
                    } else if (hasRXA | hasADSK) {
                        runmode = "RXA";
                    } else if (hasFEA) {
                        runmode = "FEAX"; // ELBENOR+
                    } else {
                        runmode = "RXA"; // obsolete (unlimited) license exists
                    }
                } else {
                    if (configValue == "0") {
                        runmode = "FEAX";
                    } else {
                        runmode = "RXA";
                    }
                }
                // In RXA mode a token with a count of 5 is written only when the RXA license or
                // the entitlement exists. Without the RXA license the manager drops to Basic mode,
                // even when the entitlement exists.
                if (runmode == "RXA") {
                    if (hasRXA | hasADSK) {
                        Application.Instance.logDebug("AssemblyRunmodeProvider: Updating Token for 5 days");
                        LicenseManagerToken.UpdateToken(5, LicenseManagerBrareRio.LicenseTypeEnum.None);
                    }
                    if (!hasRXA) // then UNLIMITED ADSK (obsolete licese) or No License at all (ADSK)
                        lm.setLicenseMode(LicenseManagerBrareRio.LicenseMode.Basic);
                }
                // With no license and no entitlement, a basic token is written, and Basic mode
                // set, only when VerifyToken("RXA") fails.
                if (!hasRXA && !hasADSK && !hasFEA)
                    if (!LicenseManagerToken.VerifyToken("RXA"))
                    {
                        Application.Instance.logDebug("AssemblyRunmodeProvider: Updating Basic Token for 2 days");
                        LicenseManagerToken.UpdateBasicToken(2, LicenseManagerBrareRio.LicenseTypeEnum.None);
                        // You can't label it as modify, as it's basic token
                        lm.setLicenseMode(LicenseManagerBrareRio.LicenseMode.Basic);
                    }
            } catch (Exception e) {
                Application.Instance.logCritical("Init Runmode threw an exception!", e);
                BrareRio.Debug.rvt_assert(false, "Exception in CheckRunmodeSituation: " + e.Message +
                    "\nInner Exception: " + (e.InnerException?.Message ?? "Not Available"));
                runmode = "RXA";
            }
            return runmode;
        }
	}
}
