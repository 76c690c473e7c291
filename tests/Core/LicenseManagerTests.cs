/*
 * Runs the app-store licence check twice on a new Revit application and expects neither call to
 * succeed. The ref argument must be left holding a message.
 */
using BrareRio.Revit;
using Xunit;

namespace BrareRio.Tests.Core
{
    public class LicenseManagerTests
    {
        [Fact]
        public void AppStoreLicenceIsRefusedWithAMessage()
        {
            var app = new Autodesk.Revit.ApplicationServices.Application();
            var manager = new LicenseManager(app, "core-test-app", "BrareRio core test");
            string message = null;

            LicenseManager.LicenseStatus first = manager.checkAppStore(ref message);
            // The second call shows that the refusal holds when the check is repeated, not only on
            // the first check.
            LicenseManager.LicenseStatus second = manager.checkAppStore(ref message);

            Assert.NotEqual(LicenseManager.LicenseStatus.Success, first);
            Assert.NotEqual(LicenseManager.LicenseStatus.Success, second);
            Assert.False(string.IsNullOrEmpty(message));
        }
    }
}
