using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// One line of a design results contents dialog: a choice among the output levels it is given.
    /// </summary>
    public class ResultContentOptionCtrl : UserControl
    {
        public ResultContentOptionCtrl()
        {
            Content = new ComboBox { ItemsSource = OutputLevelContent };
        }

        public ObservableCollection<string> OutputLevelContent { get; } = new ObservableCollection<string>();
    }
}
