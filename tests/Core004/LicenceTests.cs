/*
 * Checks that the licence service refuses login for the product string given, naming the refused
 * part in its message, and that tryLogin refuses as well. It also checks that the LOGIN_OK and Ok
 * aliases of LicenseStatus equal Success, while NoEntitilement differs from LICENSE_OK.
 */
using BrareRio.Revit;
using Xunit;

namespace BrareRio.Tests.Core004
{
    public class LicenceTests
    {
        [Fact]
        public void TheLicenceServiceRefusesEveryLoginAndSaysWhich()
        {
            LicenseManagerBrareRio lm = LicenseManagerBrareRio.Instance;
            string message = string.Empty;

            // The login string holds two parts separated by a semicolon, and the message is
            // expected to name the second.
            LicenseManagerBrareRio.LicenseStatus status = lm.login("RXA ;ELBENOR+", ref message);

            Assert.Equal(LicenseManagerBrareRio.LicenseStatus.NoEntitilement, status);
            // The callers compare with LICENSE_OK, LOGIN_OK or Ok: all of them are Success.
            Assert.NotEqual(LicenseManagerBrareRio.LicenseStatus.LICENSE_OK, status);
            Assert.Equal(LicenseManagerBrareRio.LicenseStatus.Success, LicenseManagerBrareRio.LicenseStatus.LOGIN_OK);
            Assert.Equal(LicenseManagerBrareRio.LicenseStatus.Success, LicenseManagerBrareRio.LicenseStatus.Ok);
            Assert.Contains("ELBENOR+", message);
            Assert.False(lm.exist("ELBENOR+"));
            Assert.Equal(LicenseManagerBrareRio.LicenseStatus.NoEntitilement, lm.tryLogin("ELBENOR+", ref message, 1));
        }
    }
}
