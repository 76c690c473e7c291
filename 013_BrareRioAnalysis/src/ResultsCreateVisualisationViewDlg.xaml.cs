/*
 * A WPF dialog for naming a new visualisation view, bound to the data object passed to its
 * constructor. The constructor sets that object as the data context before building the window,
 * then sets up the name textbox with characters it refuses and a rule that flags a bad name. On
 * load, the name is focused and selected. OK and Cancel record the dialog result and close.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using BrareRio.Analysis.Texts;
using BrareRio.WPF;

namespace BrareRio.Analysis
{
  public partial class ResultsCreateVisualisationViewDlg : Window
  {
    private readonly List<string> _viewTemplateSettingOptions;
    public ResultsCreateVisualisationViewDlg(ResultsCreateVisualisationViewDlgData data)
    {
      // Two localized choices, listed in this order and exposed through
      // ViewTemplateSettingOptions.
      _viewTemplateSettingOptions = new List<string>
      {
        TextResources.Instance.GetString("STR_APPLY"), 
        TextResources.Instance.GetString("STR_SET")
      };

      this.DataContext = data;
      
      OverrideCulture.InitializeComponent(this, InitializeComponent);
      VisViewNameTB.ForbiddenChars = new char[] { '%',
                                                  '!',
                                                  '$',
                                                  '{',
                                                  '}',
                                                  '[',
                                                  ']',
                                                  '<',
                                                  '>',
                                                  '~',
                                                  '`',
                                                  '´',
                                                  '\'',
                                                  '\\',
                                                  '|',
                                                  ':',
                                                  ';',
                                                  '?'};
      // A name conflicts if it ends with '.' or starts with a space, so "View." and " View" are
      // flagged. An empty name gives '\0' for both checks and is not flagged here.
      VisViewNameTB.ConflictCriteria = (s) => { return s.LastOrDefault() == '.' ||
                                                       s.FirstOrDefault() == ' '; };
    }

    public List<string> ViewTemplateSettingOptions
    {
      get { return _viewTemplateSettingOptions; }
    }

    #region UI events

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // set default focus to view name textbox
      ResultsCreateVisualisationViewDlgData data = this.DataContext as ResultsCreateVisualisationViewDlgData;
      // If the data context is not this data type, the textbox gets no focus or selection.
      if (data != null)
      {
        VisViewNameTB.SetFocus();
        // A null name places the caret at 0.
        VisViewNameTB.CaretIndex = data.ViewName?.Length ?? 0;
        VisViewNameTB.SelectAll();
      }
    }

    private void OnOkBtn_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      Close();
    }

    private void OnCancelBtn_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      Close();
    }

    private void OnHelpBtn_Click(object sender, RoutedEventArgs e)
    {
      HelpViewingUtil.ShowFEAX("cmdref/results/show.html");
    }

    #endregion
  }
}
