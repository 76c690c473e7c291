using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// The load case explorer: the loads of the model in a grid; the loads selected in the grid are
    /// shown in the view through the load case service.
    /// </summary>
    public partial class LoadCaseExplorerDlg : Window
    {
        private readonly ILoadCaseService _service;

        public LoadCaseExplorerDlg(List<LoadCaseExploredData> loads, ILoadCaseService service)
        {
            InitializeComponent();
            _service = service;
            PART_LoadGrid.ItemsSource = loads;
        }

        private void LoadGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _service?.ExposeElements(PART_LoadGrid.SelectedItems.OfType<LoadCaseExploredData>().Select(l => l.LoadId).ToList());
        }
    }
}
