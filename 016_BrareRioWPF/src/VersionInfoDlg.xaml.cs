/*
 * Shows an about dialog for the assembly that constructs it. The page is either a local HTML file
 * named by a path or a generated page built from that assembly's version and attributes. The
 * constructor captures the calling assembly and preformats the version and build-time strings.
 * Window_Loaded later reads these fields to fill AboutViewer, so the constructor has to be called
 * from the assembly being described. The button closes the dialog and reports a true dialog
 * result.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Net;

namespace BrareRio.WPF
{
    /// <summary>
    /// Interaktionslogik für VersionInfoDlg.xaml
    /// </summary>
    public partial class VersionInfoDlg : Window
    {
        private Assembly _callingAssembly;
        private string _versionStr = String.Empty;
        private string _timestampStr = String.Empty;
        private string _infoSitePath = String.Empty;


        public VersionInfoDlg(string infoSitePath)
        {
            // Null becomes empty here, so Window_Loaded only needs a whitespace check to choose
            // between the file and the generated page.
            _infoSitePath = infoSitePath ?? String.Empty;

            OverrideCulture.InitializeComponent(this, InitializeComponent);

            // Get the caller
            _callingAssembly = Assembly.GetCallingAssembly();

            // get the version out
            System.Version ver = _callingAssembly.GetName().Version;
            _versionStr = String.Format("Version: {0}", ver.ToString());
            // get the compilation date out
            System.DateTime timestamp = new DateTime(2000, 1, 1).Add(new TimeSpan(ver.Build * TimeSpan.TicksPerDay + ver.Revision * 2 * TimeSpan.TicksPerSecond));
            // The timestamp above reads Build as days after the fixed base date and Revision as
            // two-second steps since midnight, which is the scheme of auto-incremented versions.
            // For example, Revision 21600 adds 43200 seconds, which is noon on the day that Build
            // selects.
            _timestampStr = String.Format("Compilation Date: {0}", timestamp.ToString());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Check if we got a path, if so that leads to the info page, otherwise use the default text/html
            if (!String.IsNullOrWhiteSpace(_infoSitePath))
            {
                // FileMode.Open requires an existing file and throws if it is missing; the
                // read-only stream is passed straight to AboutViewer.
                FileStream webPage = new FileStream(_infoSitePath, FileMode.Open, FileAccess.Read);
                AboutViewer.NavigateToStream(webPage);
            }
            else
            {
                // Check the attributes of the calling assembly
                String titleStr = String.Empty;
                String titleCompany = String.Empty;
                String titleCopyright = String.Empty;
                // Each attribute is tested against the three types in turn, and continue skips the
                // remaining tests once one matches. If the same attribute type appears more than
                // once, the last match wins.
                foreach (Attribute attr in _callingAssembly.GetCustomAttributes())
                {
                    AssemblyTitleAttribute titleAttrib = attr as AssemblyTitleAttribute;
                    if (titleAttrib != null)
                    {
                        titleStr = String.Copy(titleAttrib.Title);
                        continue;
                    }

                    AssemblyCompanyAttribute titleComAtt = attr as AssemblyCompanyAttribute;
                    if (titleComAtt != null)
                    {
                        titleCompany = String.Copy(titleComAtt.Company);
                        continue;
                    }
                    AssemblyCopyrightAttribute titleCopyRight = attr as AssemblyCopyrightAttribute;
                    if (titleCopyRight != null)
                    {
                        titleCopyright = String.Copy(titleCopyRight.Copyright);
                        continue;
                    }
                }

                // Without a title attribute, the assembly's file name stands in as the title; a
                // Location ending in Tool.dll gives Tool.
                if (String.IsNullOrEmpty(titleStr))
                {
                    // Set it to the file name
                    titleStr = System.IO.Path.GetFileNameWithoutExtension(_callingAssembly.Location);
                }

                // write the simple HTML page
                StringBuilder sb = new StringBuilder(512);
                sb.Append("<?xml version=\"1.0\" encoding=\"utf - 8\" ?> <html> <head>");
                sb.Append("<style>");
                sb.Append("body {font-family: Roboto, Segoe UI, Arial, Helvetica; color: rgba(0,0,0,0.7); font-size: 1em;}");
                sb.Append("h1 {font-size: 1.4em; }");
                sb.Append("h2 {font-size: 1em; }");
                sb.Append(".item {font-size: 0.8em; }");
                sb.Append(".hotitem {font-size: 0.8em; color: \"red\"; }");
                sb.Append("</style></head>");
                sb.Append("<body>");

                sb.Append("<h1>").Append(WebUtility.HtmlEncode(titleStr)).Append("</h1>");
                if (!String.IsNullOrEmpty(titleCopyright))
                {
                    sb.Append("<h2>").Append(WebUtility.HtmlEncode(titleCopyright)).Append("</h2>");
                }

                sb.Append("<p class=\"hotitem\">");
                sb.Append("Development Version! Not for public use!");
                sb.Append("</p><p class=\"item\">");
                sb.Append(_versionStr).Append("<BR>");
                sb.Append(_timestampStr).Append("<BR>");
                sb.Append("</p>");

                sb.Append("BrareRio AG<BR>");
                sb.Append("Example Street 1<BR>");
                sb.Append("12345 Sampletown<BR>");
                sb.Append("Germany<BR>");
                sb.Append("info@company.example<BR>");

                sb.Append("</body>");

                AboutViewer.NavigateToString(sb.ToString());
            }
        }



        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works for a window opened with ShowDialog, which then
            // returns true; for a non-modal window the assignment throws InvalidOperationException
            // before Close runs.
            DialogResult = true;
            this.Close();
        }
    }
}
