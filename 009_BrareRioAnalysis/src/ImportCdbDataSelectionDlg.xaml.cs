using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Lets the user choose items (number, name) of another database to import. On OK the chosen
    /// items are added to the selection as (source number, target number) pairs: an item keeps its
    /// number unless the stock already uses it, else it gets the next free number.
    /// </summary>
    public partial class ImportCdbDataSelectionDlg : Window
    {
        private readonly List<int> _stock;
        private readonly List<(int, int)> _selection;

        public ImportCdbDataSelectionDlg(IEnumerable<(int, string)> asset, IEnumerable<(int, string)> stock, List<(int, int)> selection)
            : this(asset.Select(a => (a.Item1, a.Item2)), stock.Select(s => s.Item1), selection)
        {
        }

        public ImportCdbDataSelectionDlg(IEnumerable<(int, string, Brush)> asset, IEnumerable<(int, string, Brush)> stock, List<(int, int)> selection)
            : this(asset.Select(a => (a.Item1, a.Item2)), stock.Select(s => s.Item1), selection)
        {
        }

        private ImportCdbDataSelectionDlg(IEnumerable<(int, string)> asset, IEnumerable<int> stock, List<(int, int)> selection)
        {
            InitializeComponent();
            _stock = stock.ToList();
            _selection = selection;
            foreach (var item in asset)
                SourceList.Items.Add(new KeyValuePair<int, string>(item.Item1, item.Item1 + " " + item.Item2));
            SourceList.DisplayMemberPath = "Value";
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var used = new HashSet<int>(_stock);
            foreach (KeyValuePair<int, string> item in SourceList.SelectedItems)
            {
                int target = item.Key;
                while (used.Contains(target))
                    target++;
                used.Add(target);
                _selection.Add((item.Key, target));
            }
            DialogResult = true;
        }
    }
}
