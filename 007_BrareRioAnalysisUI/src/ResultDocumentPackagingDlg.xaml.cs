using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrareRio.Analysis.UI
{
  /// <summary>
  /// Dialog for displaying result documents which can be published
  /// </summary>
  public partial class ResultDocumentPackagingDlg : Window
  {
    /// <summary>
    /// Gets the data.
    /// </summary>
    public ResultDocumentPackagingDlgData Data { get { return _data; } }

    public DialogLogic Logic { get; } = new DialogLogic();

    private readonly ResultDocumentPackagingDlgData _data;

    private ObservableCollection<ResultDocumentPackagingItem> PackingList { get; set; } 
      = new ObservableCollection<ResultDocumentPackagingItem>();

    /// <summary>
    /// 0 means Category then Reference, 1 means Reference then Category; the per-group select and
    /// deselect logic depends on it matching the current GroupDescriptions.
    /// </summary>
    private int _hierarchyOrder = -1;

    private IResultDocumentManagement _resDocMgmt;

    /// <summary>
    /// Initializes a new instance 
    /// </summary>
    public ResultDocumentPackagingDlg(
      ResultDocumentPackagingDlgData data, 
      IResultDocumentManagement resultDocumentManagement)
    {
      _data = data ?? throw new ArgumentNullException(nameof(data));
      _resDocMgmt = resultDocumentManagement;
      this.DataContext = this;
      BrareRio.WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);
    }

    private void FirstColumnHeaderLabel_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      Label label = sender as Label;
      if ((label != null) &&
          (ItemsGrid != null))
      {
        // The header labels sit in a separate grid, so the data columns follow their widths by
        // display index: 2 is Designation, 4 is File, 5 is Created.
        ItemsGrid.ColumnFromDisplayIndex(2).Width = label.ActualWidth;
      }
    }

    private void ScdColumnHeaderLabel_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      Label label = sender as Label;
      if ((label != null) &&
          (ItemsGrid != null))
      {
        // Width of the button has to be taken into consideration
        ItemsGrid.ColumnFromDisplayIndex(4).Width = label.ActualWidth - 20;
      }
    }

    /// <summary>
    /// Width handling of third grid column header label
    /// </summary>
    private void ThdColumnHeaderLabel_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      Label label = sender as Label;
      if ((label != null) &&
          (ItemsGrid != null))
      {
        ItemsGrid.ColumnFromDisplayIndex(5).Width = label.ActualWidth;        
      }
    }

    /// <summary>
    /// Toggles popup which shows view options
    /// </summary>
    private void OptionMenuButton_Click(object sender, RoutedEventArgs e)
    {
      this.Logic.IsOptionMenuPopupOpen = !this.Logic.IsOptionMenuPopupOpen;
    }

    /// <summary>
    /// Toggles a flag determining the hierarchical order is first category second reference
    /// </summary>
    private void HierarchyRadioButton_Checked(object sender, RoutedEventArgs e)
    {
      // Checked can fire during InitializeComponent for the radio button that is checked by
      // default, before ItemsGrid is assigned.
      _hierarchyOrder = 0;
      if (ItemsGrid == null) return;

      // clear grouping and set hierarchy to first category and second reference
      ICollectionView containerToGroup = CollectionViewSource.GetDefaultView(ItemsGrid.ItemsSource);
      if (containerToGroup != null)
      {
        ObservableCollection<GroupDescription> groups = containerToGroup.GroupDescriptions;
        groups.Clear();
        // Group order must match _hierarchyOrder; the first description becomes the outer expander
        // level.
        groups.Add(new PropertyGroupDescription("Category"));
        groups.Add(new PropertyGroupDescription("Reference"));
      }
      _hierarchyOrder = 0;
    }

    /// <summary>
    /// Toggles a flag determining the hierarchical order is first reference
    /// second category
    /// </summary>
    private void ReverseHierarchyRadioButton_Checked(object sender, RoutedEventArgs e)
    {
      if (ItemsGrid == null) return;
      
      // clear grouping and set hierarchy to first reference and second category
      ICollectionView containerToGroup = CollectionViewSource.GetDefaultView(ItemsGrid.ItemsSource);
      ObservableCollection<GroupDescription> groups = containerToGroup.GroupDescriptions;
      groups.Clear();
      groups.Add(new PropertyGroupDescription("Reference"));
      groups.Add(new PropertyGroupDescription("Category"));
      _hierarchyOrder = 1;
    }

    /// <summary>
    /// Collapses all subcategories of the clicked header label
    /// </summary>
    private void CollapseSubcategories_Click(object sender, RoutedEventArgs e)
    {
      this.ExpandAllInLevel(sender as MenuItem, expand: false);
    }

    /// <summary>
    /// Expands all subcategories of the clicked header label
    /// </summary>
    private void ExpandSubcategories_Click(object sender, RoutedEventArgs e)
    {
      this.ExpandAllInLevel(sender as MenuItem, expand: true);
    }


    /// <summary>
    /// Expands/Collapses all expanders in the same hierarchy level as
    /// the rightclicked one, relative to the topmost expander the rightclick was on
    /// </summary>
    private void ExpandAllInLevel(MenuItem menuItem, bool expand)
    {
      if (menuItem != null)
      {
        ContextMenu contextMenu = menuItem.Parent as ContextMenu;
        if (contextMenu != null)
        {
          Expander expander = contextMenu.PlacementTarget as Expander;
          if (expander != null)
          {
            List<Expander> expanders = new List<Expander>();
            // A nested expander's siblings are found through its enclosing group expander; a
            // top-level expander has none, so the whole grid is searched.
            Expander parentExpander = WPF.VisualHelper.GetVisualParent<Expander>(expander);
            if (parentExpander != null)
            {
              // get all expander siblings
              WPF.VisualHelper.GetVisualChildren<Expander>(parentExpander, expanders);
            }
            else
            {
              // higher-level expanders use the grid as parent
              WPF.VisualHelper.GetVisualChildren<Expander>(ItemsGrid, expanders);
            }

            // toggle expand on all siblings
            expanders.ForEach(exp => { exp.IsExpanded = expand; });
          }
        }
      }
    }

    private void SelectAllInCategory_Click(object sender, RoutedEventArgs e)
    {
      this.SelectAllInCategory(sender as MenuItem, true);
    }

    private void DeselectAllInCategory_Click(object sender, RoutedEventArgs e)
    {
      this.SelectAllInCategory(sender as MenuItem, false);
    }

    private void SelectAllInCategory(MenuItem menuItem, bool select)
    {
      if (menuItem != null)
      {
        ContextMenu contextMenu = menuItem.Parent as ContextMenu;
        if (contextMenu != null)
        {
          Expander expander = contextMenu.PlacementTarget as Expander;
          if (expander != null)
          {
            Expander parentExpander = WPF.VisualHelper.GetVisualParent<Expander>(expander);
            if (parentExpander != null)
            {
              // parent and this expanders tag is the header of the grouped column the expander represents
              string parentTag = parentExpander.Tag as string;
              string expanderTag = expander.Tag as string;

              foreach (ResultDocumentPackagingItem item in _data.Supply)
              {
                // _hierarchyOrder is -1 until a hierarchy radio button raises Checked; while it is
                // -1, neither branch matches and no item changes.
                if (_hierarchyOrder == 0)
                {
                  if (item.Category == parentTag && item.Reference == expanderTag)
                  {
                    // Items marked IsNotSelectable are always forced to unselected, even when
                    // selecting.
                    item.Selected = item.IsNotSelectable ? false : select;
                  }
                }
                else if (_hierarchyOrder == 1)
                {
                  if (item.Reference == parentTag && item.Category == expanderTag)
                  {
                    item.Selected = item.IsNotSelectable ? false : select;
                  }
                }
              }
            }
            else
            {
              // tag is the header of the grouped column the expander represents
              string expanderTag = expander.Tag as string;

              foreach (ResultDocumentPackagingItem item in _data.Supply)
              {
                if (_hierarchyOrder == 0)
                {
                  if (item.Category == expanderTag)
                  {
                    item.Selected = item.IsNotSelectable ? false : select;
                  }
                }
                else if (_hierarchyOrder == 1)
                {
                  if (item.Reference == expanderTag)
                  {
                    item.Selected = item.IsNotSelectable ? false : select;
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Selects all documents independently from button states
    /// </summary>
    private void SelectAllBtn_Click(object sender, RoutedEventArgs e)
    {
      foreach (ResultDocumentPackagingItem item in _data.Supply)
      {
        item.Selected = item.IsNotSelectable ? false : true;
      }
    }

    /// <summary>
    /// Deselects all documents independently from button states
    /// </summary>
    private void DeselectAllBtn_Click(object sender, RoutedEventArgs e)
    {
      foreach (ResultDocumentPackagingItem item in _data.Supply)
      {
        item.Selected = false;
      }
    }

    /// <summary>
    /// Opens the clicked document
    /// </summary>
    private void OnPreviewDocument_Click(object sender, RoutedEventArgs e)
    {
      Button button = sender as Button;
      if (button != null)
      {
         ResultDocumentPackagingItem item = button.DataContext as ResultDocumentPackagingItem;
        if (item != null)
        {
          string path = Path.Combine(item.SourcePath, item.FileName);
          _resDocMgmt?.Open(path);
        }
      }
    }

    /// <summary>
    /// Deselects all documents independently from button states
    /// </summary>
    private void ScheduleForCalculationBtn_Click(object sender, RoutedEventArgs e)
    {
      foreach (ResultDocumentPackagingItem item in _data.Supply)
      {
        item.Selected = false;
      }

    }

    /// <summary>
    /// Packs selected documents to specified location
    /// </summary>
    private void PackBtn_Click(object sender, RoutedEventArgs e)
    {
      if (!_data.Supply.Any(i => i.Selected))
      {
        new WPF.InfoBox(LocalResources.Instance.GetString("RP_DLG_PUBLISH_DOCUMENTS"), LocalResources.Instance.GetString("WARNING_NO_FILES_SELECTED")).ShowDialog();
        return;
      }

      // load last path setting from appdata if possible
      var settings = LastSettings.Read();
      // Falls back to the user's documents folder when there is no stored setting or the stored
      // path is null.
      string lastPath = settings?.LastTargetPath ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal);

      // target choice  
      var folderDlg = new System.Windows.Forms.FolderBrowserDialog()
        { Description = LocalResources.Instance.GetString("STR_DESTINATION_PATH"), ShowNewFolderButton = true, SelectedPath = lastPath };

      if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        if (String.IsNullOrWhiteSpace(folderDlg.SelectedPath))
        {
          return;
        }

        int itemsCopied = 0;
        int itemsFailed = 0;

        // Items with an empty file name, a missing source, or a failed copy are each counted once
        // in itemsFailed.
        foreach (ResultDocumentPackagingItem item in _data.Supply.Where(i => i.Selected))
        {
          if (string.IsNullOrWhiteSpace(item.FileName))
          {
            itemsFailed++;
            continue;
          }

          string sourceFilename = Path.Combine(item.SourcePath, item.FileName);

          // Relative source paths are resolved against the document management home path before
          // the existence check.
          if (!Path.IsPathRooted(sourceFilename))
          {
            sourceFilename = Path.Combine(_resDocMgmt.HomePath, sourceFilename);
          }

          if (!File.Exists(sourceFilename))
          {
            itemsFailed++;
            continue;
          }

          string targetFilename = Path.Combine(folderDlg.SelectedPath, item.FileName);

          try
          {
            // Existing files of the same name in the target folder are overwritten; any copy error
            // only counts as a failure and the loop continues.
            File.Copy(sourceFilename, targetFilename, true);
            itemsCopied++;
          }
          catch (Exception)
          {
            itemsFailed++;
            continue;
          }
        }
        // show status
        string message = string.Format(LocalResources.Instance.GetString("RP_DLG_SUCCESS_MSG"), itemsCopied, itemsFailed);
        WPF.InfoBox infobox = new WPF.InfoBox(LocalResources.Instance.GetString("RP_DLG_PUBLISH_DOCUMENTS"), message);
        infobox.ShowDialog();

        // store last path
        if (settings == null)
        {
          settings = new LastSettings();
        }
        settings.LastTargetPath = folderDlg.SelectedPath;
        settings.Write();
      }
    }

    /// <summary>
    /// Triggers the combined view of selected documents
    /// </summary>
    private void CombinedViewBtn_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      if (_resDocMgmt == null)
      {
        return;
      }

      try
      {
        // get the selected documents
        // limit quantity to *.plb files, as the database can only browse SIN models and .plb files
        List<ResultDocumentScheduleItem> selItems = ItemsGrid.Items.Cast<ResultDocumentPackagingItem>().
          Where(i => i.Selected && Path.GetExtension(i.FileName) == ".plb").
          Select(i => new ResultDocumentScheduleItem { Designation = i.Designation, FilePath = Path.Combine(i.SourcePath, i.FileName) }).ToList();            

        if (selItems.Count == 0)
        {
          return;
        }

        List<string> selectedFiles = new List<string>();
        // With more than one candidate, the user picks files in the schedule dialog; cancelling it
        // aborts without browsing.
        if (selItems.Count > 1)
        {
          // there are several models to chose from
          ResultDocumentScheduleDlg scheduleDlg = new ResultDocumentScheduleDlg(selItems, _resDocMgmt);
          scheduleDlg.Owner = this;
          if (scheduleDlg.ShowDialog() == true)
          {
            foreach (ResultDocumentScheduleItem scheduledItem in scheduleDlg.ScheduledItems)
            {
              selectedFiles.Add(Path.IsPathRooted(scheduledItem.FilePath) ? scheduledItem.FilePath : Path.Combine(_resDocMgmt.HomePath, scheduledItem.FilePath));
            }
          }
          else
          {
            return;
          }
        }
        else
        {
          // only a single model was selected
          string filePath = selItems.First().FilePath;
          selectedFiles.Add(Path.IsPathRooted(filePath) ? filePath : Path.Combine(_resDocMgmt.HomePath, filePath));
        }

        // Files are checked again because they may have been removed since the list was built; a
        // single missing file aborts the whole view.
        if (selectedFiles.Any(f => !File.Exists(f)))
        {
          // the file has been removed meanwhile
          WPF.AbortionBox abortbox = new WPF.AbortionBox(string.Empty,
            LocalResources.Instance.GetString("WARNING_FILE_IN_QUANTITY_DOES_NOT_EXIST"));
          abortbox.ShowDialog();
          return;
        }

        // start the PLB browser       
        string res;
        if (selectedFiles.Count == 1)
        {
          // single model mode
          res = _resDocMgmt.StartReportBrowsing(selectedFiles.First(), null);
        }
        else
        {
          // combined view mode

          // 1) copy all files to a tmp folder with a common basename and different extensions
          string tmpDirPath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension("brareriotemp_" + Path.GetRandomFileName().ToUpper()));
          DirectoryInfo di = Directory.CreateDirectory(tmpDirPath);
          // The first file keeps its own name and is the main file handed to the browser; later
          // files only get random names in the same folder.
          string mainFilePath = Path.Combine(tmpDirPath, Path.GetFileName(selectedFiles.First()));
          File.Copy(selectedFiles.First(), mainFilePath);
          List<string> additionals = new List<string>();          
          foreach (string file in selectedFiles.Skip(1)) // all but the first file
          {
            // Each additional file gets a random base name with a .plb extension, so two sources
            // with the same file name cannot overwrite each other in the temp folder.
            string addFile = Path.ChangeExtension(Path.GetRandomFileName(), ".plb");
            string addFilePath = Path.Combine(tmpDirPath, addFile);
            File.Copy(file, addFilePath);
            additionals.Add(addFile);
          }

          // 2) just give the splitted path information to the db application
          res = _resDocMgmt.StartReportBrowsing(mainFilePath, additionals);
        }
        
        // A non-empty result string from the browser start is treated as a warning message to
        // show.
        if(!string.IsNullOrEmpty(res)) 
        {
          var resultWindow = new WPF.WarningBox(LocalResources.Instance.GetString("STR_WARNING"), res, false);
          resultWindow.Owner = this;
          resultWindow.ShowDialog();
        }
      }
      catch (Exception ex)
      {
        // Any failure, including copy or temp-folder errors, is reported through the assert
        // service rather than thrown out of the click handler.
        string exMessage = $"Exception: {ex.Message}\nSource: {ex.Source}\nTrace: {ex.StackTrace}";
        WPF.PublicResources.Instance.AssertService?.Invoke(false, exMessage);
      }
    }

    /// <summary>
    /// Closes the dialog with true
    /// </summary>
    private void OkBtn_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      Close();
    }

    /// <summary>
    /// Closes the dialog with false
    /// </summary>
    private void CancelBtn_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }

    /// <summary>
    /// Shows help page
    /// </summary>
    private void OnHelpBtn_Click(object sender, RoutedEventArgs e)
    {
      LocalResources.Instance.HelpPageViewer?.Invoke("cmdref/results/publish.html");
    }

    /// <summary>
    /// Shows the exact creation time as tooltip
    /// </summary>
    private void TSCreated_ToolTipOpening(object sender, ToolTipEventArgs e)
    {
      var textBlock = sender as TextBlock;
      if (textBlock != null)
      {
        var packageItem = textBlock.DataContext as ResultDocumentPackagingItem;
        if (packageItem != null)
        {
          // The tooltip is set on opening so it shows the exact RFC1123 form rather than the
          // relative text in the cell.
          textBlock.ToolTip = string.Format("{0:R}", packageItem.TsCreated);
        }
      }
    } 

    #region ObservableObject

    /// <summary>
    /// Provides necessary interface and methods for logic implementation
    /// </summary>
    public class DialogLogic : INotifyPropertyChanged
    {
      #region Fields

      private bool _isOptionMenuPopupOpen;

      #endregion Fields

      #region Properties

      public bool IsOptionMenuPopupOpen
      {
        get { return _isOptionMenuPopupOpen; }
        set
        {
          if (value != _isOptionMenuPopupOpen)
          {
            _isOptionMenuPopupOpen = value;
            NotifyPropertyChanged("IsOptionMenuPopupOpen");
          }
        }
      }
      #endregion Properties

      #region INotifyPropertyChanged

      public event PropertyChangedEventHandler PropertyChanged;

      private void NotifyPropertyChanged(String propertyName)
      {
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
      }
      #endregion INotifyPropertyChanged
    }
    #endregion ObservableObject

    /// <summary>
    /// Provides persistance definition to remember the last target path
    /// </summary>
    [Serializable]
    public class LastSettings : ISerializable
    {
      private string _lastTargetPath;
      /// <summary>
      /// Last target path selected to publish results
      /// </summary>
      public string LastTargetPath
      {
        get { return _lastTargetPath; }
        set
        {
          if (value == _lastTargetPath)
            return;
          _lastTargetPath = value;
        }
      }

      /// <summary>
      /// Runs before deserialization so the field is an empty string rather than null when no value
      /// is restored.
      /// </summary>
      [OnDeserializing]
      private void SetDefaults(StreamingContext sc)
      {
        _lastTargetPath = String.Empty;
      }

      #region ISerializable interface members

      void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
      {
        // The value is stored under the key "Layers"; changing this key would make earlier stored
        // settings unreadable here.
        info.AddValue("Layers", _lastTargetPath);
      }
      #endregion ISerializable interface members

      #region Static members

      /// <summary>
      /// Reads the kind of persistent data last time last used
      /// </summary>
      public static LastSettings Read()
      {
        // Read may return null; callers fall back to a default path and create a new instance
        // before writing.
        return AppDataSerializer.ReadSettings<LastSettings>("Analysis + Design", "PublishResultDocuments");
      }

      /// <summary>
      /// Saves the kind of persistent data
      /// </summary>
      public void Write()
      {
        AppDataSerializer.WriteSettings(this, "Analysis + Design", "PublishResultDocuments");
      }
      #endregion Static members
    }
  }

  /// <summary>
  /// Provides a localized string representation of a DateTime
  /// </summary>
  [ValueConversion(typeof(DateTime), typeof(string))]
  public sealed class DateTimeToString : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is DateTime)
      {
        // human friendlier representation for rounded timestamp repesentation
        DateTime dtValue = (DateTime)value;
        // Ticks below 1001 are treated as unset, such as default(DateTime), and shown as an empty
        // cell.
        if (dtValue.Ticks < 1001)
        {
          // uninitialized timestamps are shown as an empty field
          return string.Empty;
        }
        else
        {
          // The span counts from now back to the timestamp; a timestamp in the future gives a
          // negative span, which takes the hours/minutes branch with negative parts.
          long ticks = DateTime.Now.Ticks - dtValue.Ticks;
          TimeSpan span = new TimeSpan(ticks);
          if (span.Days > 0)
          {
            // Spans of 31 days or more show the absolute date instead of a relative count.
            if (span.Days < 31)
            {
              DateTime cltm  = DateTime.Now;

              // Calculates the nearest dayboundary
              // count of last midnights minus last midnights before current date plus the already started day
              DateTime lastMidnights = cltm.AddDays(-span.Days);

              // last on the same day means you measure from today back 2 days but only one date boundary has passed
              int days = (dtValue.Day == lastMidnights.Day) ?
                span.Days : span.Days + 1;

              return days == 1 ?                             
                string.Format(LocalResources.Instance.GetString("DT_FORMAT_TIMESPAN_AGO"),
                LocalResources.Instance.GetString("DT_ONE_DAY"))
                :
                string.Format(LocalResources.Instance.GetString("DT_FORMAT_DAYS_AGO"), days);
            }
            else
            {
              return string.Format("{0:dd. MMM yyyy}", dtValue);
            }
          }
          else
          {
            // hour
            string strHours = span.Hours == 1 ?
              LocalResources.Instance.GetString("DT_ONE_HOUR")
              :
              string.Format(LocalResources.Instance.GetString("DT_FORMAT_HOURS"), span.Hours);

            // minutes
            string strMinutes = span.Minutes == 1 ?
              LocalResources.Instance.GetString("DT_ONE_MINUTE")
              :
              string.Format(LocalResources.Instance.GetString("DT_FORMAT_MINUTES"), span.Minutes);

            // seconds
            string strSeconds = span.Seconds == 1 ?
              LocalResources.Instance.GetString("DT_ONE_SECOND")
              :
              string.Format(LocalResources.Instance.GetString("DT_FORMAT_SECONDS"), span.Seconds);
           

            // choice of combined units

            StringBuilder sb = new StringBuilder();
            // Only the two largest nonzero units are shown, e.g. 2 h 5 min 40 s shows hours and
            // minutes, 0 h 5 min 40 s shows minutes and seconds.
            if (span.Hours > 0)
            {
              sb.Append(strHours).Append(", ").Append(strMinutes);
            }
            else if (span.Minutes > 0)
            {
              sb.Append(strMinutes).Append(", ").Append(strSeconds);
            }
            else
            {
              sb.Append(strSeconds);
            }
            return string.Format(LocalResources.Instance.GetString("DT_FORMAT_TIMESPAN_AGO"),
              sb.ToString());
          }
        }
      }
      else
      {
        return value?.ToString() ?? string.Empty;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  /// <summary>
  /// Provides a visual image of a file type
  /// </summary>
  [ValueConversion(typeof(string), typeof(System.Windows.Media.Brush))]
  public sealed class FileTypeIconToBrushConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      string file = value as string;
      // Non-string values, including null, give no brush, so the icon cell stays empty.
      if (file != null)
      {
        WPF.FileIconAgent fileIconAgent = WPF.FileIconAgent.Instance;
        return fileIconAgent.GetImageBrush(file);        
      }
      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
