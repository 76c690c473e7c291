using System.Collections.Generic;
using System.Windows;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The task monitor: the list of analysis tasks and their states.
    /// </summary>
    public partial class AnalysisTasksDlg : Window
    {
        public AnalysisTasksDlg(IEnumerable<AnalysisTask> tasks)
        {
            InitializeComponent();
            PART_TaskList.ItemsSource = tasks;
        }
    }
}
