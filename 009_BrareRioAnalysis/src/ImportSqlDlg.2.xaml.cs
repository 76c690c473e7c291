/*
 * Code-behind for a modal WPF dialog bound to an ImportSqlDlgData; the OK and Cancel buttons set
 * DialogResult to true or false and close the window.
 */
using System.Windows;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Interaction logic for ImportSqlDlg.xaml
    /// </summary>
    public partial class ImportSqlDlg : Window
    {
        public ImportSqlDlg(ImportSqlDlgData data)
        {
            // DataContext is assigned before the XAML is loaded, so the bindings resolve against
            // data as soon as they are created.
            DataContext = data;
            BrareRio.WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }
    }
}
