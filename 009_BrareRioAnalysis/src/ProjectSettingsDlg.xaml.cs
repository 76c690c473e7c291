/*
 * Shows the project settings window, whose tabs are bound to the given settings objects. The
 * design code selection fills the system tab, and one common settings object feeds both the common
 * tab and the working-path tab. A null argument collapses the tabs it would feed and moves the
 * initial selection to a remaining tab. OK and Cancel only set DialogResult and close.
 */
using System;
using Ctrl = System.Windows.Controls;
using Win = System.Windows;
using WinForms = System.Windows.Forms;

using System.Windows.Controls;

using BrareRio.DB;
using BrareRio.ExtensionMethods;



namespace BrareRio.Analysis
{
  /// <summary>
  /// Interaction logic for ProjectSettingsDlg.xaml
  /// </summary>
  public partial class ProjectSettingsDlg : Win.Window
  {
    
    public ProjectSettingsDlg(FeaxProjectCommonSettings prj_data, DesignCodeSelectionCtrlData sys_data)
    {
      // At least one settings object is required, otherwise no tab could be filled.
      if (prj_data == null && sys_data == null) throw new ArgumentNullException("Project Setting Dialog needs at least one setting object");
      WPF.OverrideCulture.InitializeComponent(this, new Action(InitializeComponent));

      if (sys_data != null)
      {
        ProjectSystemSettingsTab.DataContext = sys_data;

        // Outside IsRxa mode the design code is shown but cannot be changed. Its info element is
        // hidden yet still takes layout space.
        if (!Application.Instance.IsRxa)
        {
          DesignCodeCtrl.IsEnabled = false;
          DesignCodeInfo.Visibility = Win.Visibility.Hidden;
        }
      }
      else
      {
        // Without system data the window opens on tab index 1 and the system tab is collapsed.
        MainTab.SelectedIndex = 1;
        ProjectSystemSettingsTab.Visibility = Win.Visibility.Collapsed;
      }

      if (prj_data != null)
      {
        CommonSettingsTab.DataContext = prj_data;
        BrarerioPathTab.DataContext = prj_data;
      }
      else
      {
        if (sys_data == null)
        {
          MainTab.SelectedIndex = 2;
        }

        CommonSettingsTab.Visibility = Win.Visibility.Collapsed;
        BrarerioPathTab.Visibility = Win.Visibility.Collapsed;
      }
    }
    
    private void OkButton_Click(object sender, Win.RoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }

    private void CancelButton_Click(object sender, Win.RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    private void HelpButton_Click(object sender, Win.RoutedEventArgs e)
    {
      HelpViewingUtil.ShowFEAX("cmdref/manage/project_settings.html");
    }

    private void ResetPathButton_Click(object sender, Win.RoutedEventArgs e)
    {
      FeaxProjectCommonSettings prj = BrarerioPathTab.DataContext as FeaxProjectCommonSettings;
      if (prj != null)
      {
        // Resetting writes an empty string, not null.
        prj.BrarerioWorkingDirectoryOverride = string.Empty;
      }
    }

    private void BrowsePathButton_Click(object sender, Win.RoutedEventArgs e)
    {
      FeaxProjectCommonSettings prj = BrarerioPathTab.DataContext as FeaxProjectCommonSettings;
      if (prj != null)
      {
        var dlg = new WinForms.FolderBrowserDialog()
        {
          Description = LocalResources.Instance.GetString("PP_DLG_COMMON_PATH_SELECTION_PROMPT"),
          ShowNewFolderButton = true
        };

        // The folder browser opens at the current override if there is one, otherwise at the
        // user's Personal folder.
        if (prj.IsBrarerioWorkingDirectoryOverride)
        {
          dlg.SelectedPath = prj.BrarerioWorkingDirectoryOverride;
        }
        else
        {
          // fallback display path
          dlg.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        if (dlg.ShowDialog() == WinForms.DialogResult.OK)
        {
          // Only a confirmed, non-blank selection replaces the override; cancelling leaves it
          // unchanged.
          if (!string.IsNullOrWhiteSpace(dlg.SelectedPath))
          {
            prj.BrarerioWorkingDirectoryOverride = dlg.SelectedPath;
          }
        }
      }
    }
  }

}
