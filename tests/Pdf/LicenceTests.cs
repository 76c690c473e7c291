/*
 * The add-in's app store licence check for the 3D PDF export fails in this environment and yields
 * a message. The export command then ends Failed and passes that same message back through its
 * message argument.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Revit;
using BrareRio.Revit.Entitlement;
using BrareRio.Rvt2pdf;
using Xunit;

namespace BrareRio.Tests.Pdf
{
    public class LicenceTests
    {
        [Fact]
        public void TheExportsAppStoreLicenceIsRefusedAndTheExportEndsWithItsMessage()
        {
            var app = new UIApplication();
            app.ActiveUIDocument = new UIDocument(new Document()) { Application = app };
            BrareRio.Application.Instance.RevitUIApplication = app;

            string message = "";
            // A fresh licence manager gives the expected refusal message, which is compared with
            // the command's own.
            LicenseManager lm = LicenseManagerRvt2pdf.createFor3dPdfExport2017();
            Assert.NotEqual(LicenseManager.LicenseStatus.Success, lm.checkAppStore(ref message));
            Assert.False(string.IsNullOrEmpty(message));

            string refused = "";
            Assert.Equal(Result.Failed, new PdfExportCmd().Execute(new ExternalCommandData(app), ref refused, new ElementSet()));
            Assert.Equal(message, refused);
        }
    }
}
