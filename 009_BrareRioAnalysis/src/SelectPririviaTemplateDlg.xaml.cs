using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace BrareRio.Analysis
{
    /// <summary>
    /// UI-Data for SelectPririviaTemplateData
    /// </summary>
    public class SelectPririviaTemplateData : INotifyPropertyChanged
    {
        /// <summary>
        /// The ListBox binds through IsolateFilenameConverter, which returns a new list, so
        /// CollectionChanged on this collection does not reach it. Raising PropertyChanged makes
        /// the binding convert again.
        /// </summary>
        public void NotifyZentaRelTemplatesChanged()
        {
            NotifyPropertyChanged("ZentaRelTemplates");
        }
        /// <summary>
        /// collection of pririvia templates
        /// </summary>
        public ObservableCollection<string> ZentaRelTemplates { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// default path for explore dialog
        /// </summary>
        public string DefaultPath
        {
            get
            {
                return _defaultPath;
            }
            set
            {
                // Returning early means an unchanged value raises no PropertyChanged.
                if (value == _defaultPath)
                {
                    return;
                }

                _defaultPath = value;
                NotifyPropertyChanged("DefaultPath");
            }
        }

        /// <summary>
        /// BEWARE: may be empty or non-existent (path) file-name!
        /// </summary>
        public string SelectedZentaRelTemplate
        {
            get
            {
                return _selectedZentaRelTemplate;
            }
            set
            {
                // Holds a full path taken from ZentaRelTemplates, not the shortened name shown in
                // the list.
                if (value == _selectedZentaRelTemplate)
                {
                    return;
                }

                _selectedZentaRelTemplate = value;
                NotifyPropertyChanged("SelectedZentaRelTemplate");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string _defaultPath = string.Empty;
        private string _selectedZentaRelTemplate = string.Empty;

        /// <summary>
        /// WPF reads an empty property name as a change to every property.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Dialog for selection of an pririvia template file to use/start with!
    /// </summary>
    public partial class SelectPririviaTemplateDlg : Window, IComponentConnector
    {
        /// <summary>
        /// Constructor
        /// </summary>
		/// <param name="data">the SelectPririviaTemplateData</param>
        public SelectPririviaTemplateDlg(SelectPririviaTemplateData data)
        {
            // pass data context
            DataContext = data;

            // override current culture values
            WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);

            // Preselects the first template whose full path contains "DIN EN1992". If none
            // matches, nothing is selected and SelectedZentaRelTemplate stays empty.
            var beamDefaultFilename = data.ZentaRelTemplates.FirstOrDefault(s => s.Contains("DIN EN1992"));
            if (string.IsNullOrEmpty(beamDefaultFilename) == false)
            {
                // Setting SelectedIndex raises SelectionChanged, which copies the path into
                // SelectedZentaRelTemplate. The index matches because the converter keeps order
                // and count.
                TemplateList.SelectedIndex = data.ZentaRelTemplates.IndexOf(beamDefaultFilename);
            }
        }

        /// <summary>
        /// Called when ok button has been clicked
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Called when cancel button has been clicked
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Called when help-button has been clicked!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void BtnHelp_Click(object sender, RoutedEventArgs args)
        {
            HelpViewingUtil.ShowFEAX("cmdref/analysis/start.html");
        }

        /// <summary>
        /// Explore pririvia template-files and select the chosen one
        /// </summary>
        /// <param name="sender">Button instance</param>
        /// <param name="e">arguments</param>
        private void BtnExploreTemplateFile_Click(object sender, RoutedEventArgs e)
        {
            // The ?? fallback to the Personal folder applies only when DataContext is not
            // SelectPririviaTemplateData. An empty DefaultPath is passed on unchanged.
            var dataContext = this.DataContext as SelectPririviaTemplateData;

            //-------------------------------------------------------------
            // Open file-dialog and get file
            var dialog = new System.Windows.Forms.OpenFileDialog()
            {
                Title = LocalResources.Instance.GetString("OPEN_TMPL_DLG_TITLE"),                
                Filter = LocalResources.Instance.GetString("STR_TEMPLATE_FILES") + " (*.pririvia)|*.pririvia",
                FilterIndex = 1,
                DefaultExt = ".pririvia",
                CheckFileExists = true,
                CheckPathExists = true,
                InitialDirectory = dataContext?.DefaultPath ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                Multiselect = false
            };
            
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK &&
                string.IsNullOrWhiteSpace(dialog.FileName) == false)
            {
                // check if already exists
                int index = dataContext.ZentaRelTemplates.IndexOf(dialog.FileName);
                // The comparison is exact and case-sensitive, so the same file picked with
                // different casing is added twice.
                if (index < 0)
                {
                    dataContext.ZentaRelTemplates.Add(dialog.FileName);

                    // NotifyPropertyChanged (see above method!)
                    dataContext.NotifyZentaRelTemplatesChanged();
                    TemplateList.SelectedIndex = dataContext.ZentaRelTemplates.Count - 1;
                }
                else
                {
                    TemplateList.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// Occurs when a element in the list is selected!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TemplateList_Selected(object sender, RoutedEventArgs e)
        {
            var listBox = sender as ListBox;
            var dataContext = this.DataContext as SelectPririviaTemplateData;
            if (dataContext != null && listBox != null && listBox.SelectedIndex >= 0)
            {
                // The list index maps straight onto ZentaRelTemplates, so the full path is stored
                // rather than the displayed name.
                dataContext.SelectedZentaRelTemplate = dataContext.ZentaRelTemplates[listBox.SelectedIndex];                
            }
            else
            {
                dataContext.SelectedZentaRelTemplate = string.Empty;
            }
        }
    }
}
