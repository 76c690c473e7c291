/*
 * Two abstract command bases that differ only in their licence check: FeaxCommand logs in with a
 * stage chosen by application mode and fails on any status other than Ok, while NoLicCommand
 * grants free access and always passes.
 */
using System;
using BrareRio;
using BrareRio.Revit;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
	public abstract class FeaxCommand : BrareRio.ExternalCommandBase
	{
		protected override bool checkLicense(ref String message)
		{
			bool bOK = false;
			LicenseManagerBrareRio lmngr = LicenseManagerBrareRio.Instance;
			// The licence stage depends on the application mode: "RXA" when IsRxa is set,
			// otherwise "ELBENOR+".
			var stage = BrareRio.Application.Instance.IsRxa ? "RXA" : "ELBENOR+";
			bOK = lmngr.login( stage, ref message) == LicenseManagerBrareRio.LicenseStatus.Ok;
		    if (!bOK)
		    {
		        message = "BrareRio Licensing Error" + '\n' + message;
		    }
			return bOK;
		}
	}
	public abstract class NoLicCommand : BrareRio.ExternalCommandBase
	{
		protected override bool checkLicense(ref String message)
		{
			LicenseManagerBrareRio lmngr = LicenseManagerBrareRio.Instance;
			lmngr.freeAccess();
			return true;
		}
	}
}
