/*
 * Runs the PDF add-in's settings, about, help and licence commands through their Execute entry
 * point against in-memory documents. DialogDriver answers the modal forms these commands open, and
 * consoleOf captures what they write to the console. Every run builds fresh command data through
 * commandData, which also replaces the application singleton's RevitUIApplication. Each test
 * checks the command's Result, plus one of: what a dialog showed, what the console received, or
 * what the settings command left in the document's dictionary.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using BrareRio.Rvt2pdf;
using elbenor.pdf3d.wrapper;
using Xunit;

namespace BrareRio.Tests.Pdf
{
    public class CommandTests
    {
        /// <summary>
        /// Both the returned command data and BrareRio.Application.Instance end up pointing at the
        /// same new UIApplication, whose active UI document wraps the given document; each call
        /// replaces the singleton's previous value.
        /// </summary>
        private static ExternalCommandData commandData(Document doc)
        {
            var app = new UIApplication();
            app.ActiveUIDocument = new UIDocument(doc) { Application = app };
            BrareRio.Application.Instance.RevitUIApplication = app;
            return new ExternalCommandData(app);
        }

        /// <summary>
        /// The message a command writes back is dropped, and no elements are passed in, so tests
        /// can only judge a command by its Result and its side effects.
        /// </summary>
        private static Result run(IExternalCommand command, Document doc)
        {
            string message = "";
            return command.Execute(commandData(doc), ref message, new ElementSet());
        }

        /// <summary>
        /// Console.Out is swapped for a StringWriter only while the action runs; the finally block
        /// restores the previous writer even when the action throws, so later output is not
        /// swallowed.
        /// </summary>
        private static string consoleOf(Action action)
        {
            TextWriter before = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(before);
            }
            return output.ToString();
        }

        [Fact]
        public void SettingsChosenInTheDialogAreStoredInTheDocumentAndReadBack()
        {
            var doc = new Document { PathName = Path.Combine(Path.GetTempPath(), "House.rvt") };
            string chosen = Path.Combine(Path.GetTempPath(), "chosen.pdf");
            using (var dialog = new DialogDriver<SettingsPdfExportDlg>(dlg =>
            {
                // Find with searchAllChildren false looks only at the form's direct children, and
                // the [0] index throws if no control of that name exists.
                dlg.Controls.Find("pdfPath", false)[0].Text = chosen;
                ((System.Windows.Forms.ComboBox)dlg.Controls.Find("pageSize", false)[0]).SelectedItem = Rvt2pdfSettingsData.pageDescription(PDFpageSize.A3);
                // Setting DialogResult on a modal form closes it, so the command's ShowDialog call
                // returns OK and Execute continues.
                dlg.DialogResult = DialogResult.OK;
            }))
            {
                Assert.Equal(Result.Succeeded, run(new SettingsPdfExport(), doc));
                Assert.Equal(1, dialog.TimesShown);
            }

            // Reading the settings back under this key through ProjectDictionaryAccess shows the
            // command stored them in the document itself.
            Assert.True(new ProjectDictionaryAccess(doc).deserializeFromDictionary("BrareRio_Rvt2pdf_SettingsData", out Rvt2pdfSettingsData stored));
            Assert.Equal(chosen, stored.m_pdfPath);
            Assert.Equal(PDFpageSize.A3, stored.m_pageCode);
        }

        [Fact]
        public void CancellingTheSettingsDialogStoresNothing()
        {
            var doc = new Document { PathName = Path.Combine(Path.GetTempPath(), "Shed.rvt") };
            using (new DialogDriver<SettingsPdfExportDlg>(dlg => dlg.DialogResult = DialogResult.Cancel))
                Assert.Equal(Result.Failed, run(new SettingsPdfExport(), doc));

            // After Cancel the command returns Failed and the dictionary has no entry under the
            // key, so the read reports false and leaves the out value null.
            Assert.False(new ProjectDictionaryAccess(doc).deserializeFromDictionary("BrareRio_Rvt2pdf_SettingsData", out Rvt2pdfSettingsData stored));
            Assert.Null(stored);
        }

        [Fact]
        public void AboutShowsTheExportAndItsVersion()
        {
            string shown = null;
            using (var dialog = new DialogDriver<AboutPdfExport>(dlg =>
            {
                // Only the form's top-level controls are visited; their texts are joined one per
                // line, starting from null, which string concatenation treats as empty.
                foreach (Control control in dlg.Controls)
                    shown += control.Text + "\n";
                dlg.DialogResult = DialogResult.OK;
            }))
            {
                Assert.Equal(Result.Succeeded, run(new AboutPdfExportCmd(), new Document()));
                Assert.Equal(1, dialog.TimesShown);
            }
            Assert.Contains("3D PDF Export", shown);
            // The expected version is read from the assembly that defines the dialog, so the check
            // holds whatever version number the build carries.
            Assert.Contains("Version " + typeof(AboutPdfExport).Assembly.GetName().Version, shown);
        }

        /// <summary>
        /// The add-ins' content (help pages, design templates) ships beside their assemblies; the
        /// test runner may load a shadow copy of the type's assembly from elsewhere, so it is laid
        /// beside that copy too.
        /// </summary>
        internal static void layContentBesideTheAssembly(Type type)
        {
            string target = Path.Combine(Path.GetDirectoryName(type.Assembly.Location), "content");
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "content");
            // When the assembly is not shadow-copied, target and source are the same folder, so
            // the existing target ends the method; without a source folder there is nothing to
            // copy.
            if (Directory.Exists(target) || !Directory.Exists(source))
                return;
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Stripping the source path and its separator gives the relative path, e.g.
                // source/3dpdf/index.html becomes 3dpdf/index.html, which is then recreated under
                // the target.
                string copy = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        [Fact]
        public void HelpOpensTheCommandsHelpPage()
        {
            layContentBesideTheAssembly(typeof(HelpPdfExportCmd));
            Result result = Result.Failed;
            string output = consoleOf(() => result = run(new HelpPdfExportCmd(), new Document()));
            Assert.Equal(Result.Succeeded, result);
            Assert.Contains("Help: ChmFile", output);
            // Backslashes are turned into slashes so the check holds with either path separator.
            Assert.Contains("/3dpdf/index.html", output.Replace('\\', '/'));
        }

        [Fact]
        public void LicenceCodeAndLicenceInformationAreShown()
        {
            string caption = null;
            // A driver for plain Form matches any visible form, so the first new window the
            // command shows is taken as the licence code box and closed.
            using (var box = new DialogDriver<Form>(f =>
            {
                caption = f.Text;
                f.Close();
            }))
            {
                Assert.Equal(Result.Succeeded, run(new getLicenseCodeCmd(), new Document()));
                Assert.Equal(1, box.TimesShown);
            }
            Assert.Equal("BrareRio: License Code", caption);

            Result result = Result.Failed;
            string output = consoleOf(() => result = run(new showLicenseInfoCmd(), new Document()));
            Assert.Equal(Result.Succeeded, result);
            Assert.Contains("BrareRio: Current License information", output);
            Assert.Contains("license type", output);
        }
    }
}
