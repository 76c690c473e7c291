/*
 * Base for commands that need no license; the check always passes and leaves the message
 * untouched.
 */
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    public abstract class NoLicCommand : BrareRio.ExternalCommandBase
    {
        protected override bool checkLicense(ref string message) {
            return true;
        }
    }
}
