/*
 * Builds a split button entirely in code: a main button showing the selected item's icon, a narrow
 * arrow toggle, and a popup holding one button per item, rebuilt whenever Items changes. The
 * current choice lives in the SelectedIndex dependency property, and its change callback refreshes
 * the main button and, unless the static PlayPossum flag is set, runs the new item's command.
 * Execute runs a command only when one exists and CanExecute(null) is true.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace BrareRio.WPF
{
    /// <summary>
    /// A button for a group of actions: it shows the selected action's icon and runs it on a
    /// click; the arrow beside it opens the list of all actions, and picking one selects and runs
    /// it. While PlayPossum is set, selecting an action (e.g. to mirror a state changed elsewhere)
    /// runs nothing.
    /// </summary>
    public class FlyoutActionButton : ContentControl
    {
        /// <summary>
        /// Static, so setting it silences selection-driven runs for every FlyoutActionButton in the
        /// process at once.
        /// </summary>
        public static bool PlayPossum { get; set; }

        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(FlyoutActionButton),
                new FrameworkPropertyMetadata(-1, OnSelectedIndexChanged));

        private readonly Button _main;
        private readonly ToggleButton _arrow;
        private readonly Popup _flyout;
        private readonly StackPanel _list;

        public FlyoutActionButton()
        {
            // RebuildList ends with ShowSelected, so an index set before the items arrive shows up
            // later: with SelectedIndex 2 and no items, the icon appears only once a third item is
            // added.
            Items.CollectionChanged += (s, e) => RebuildList();
            _main = new Button { MinWidth = 24, MinHeight = 24 };
            _main.Click += (s, e) => Execute(SelectedItem);
            _arrow = new ToggleButton { Width = 10, Content = "\u25BE" };
            _list = new StackPanel();
            // With StaysOpen false, a click elsewhere closes the popup, and the Closed handler
            // below unchecks the arrow so that its next click opens the popup again.
            _flyout = new Popup { Child = new Border { Child = _list, BorderThickness = new Thickness(1), BorderBrush = System.Windows.Media.Brushes.Gray, Background = System.Windows.Media.Brushes.White }, PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            _arrow.Checked += (s, e) => _flyout.IsOpen = true;
            _flyout.Closed += (s, e) => _arrow.IsChecked = false;
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_main);
            panel.Children.Add(_arrow);
            panel.Children.Add(_flyout);
            Content = panel;
        }

        public ObservableCollection<IFlyoutActionButtonItem> Items { get; } = new ObservableCollection<IFlyoutActionButtonItem>();

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// An index outside the list, such as one left over after items were removed, yields null
        /// instead of throwing.
        /// </summary>
        public IFlyoutActionButtonItem SelectedItem => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;

        private static void OnSelectedIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var b = (FlyoutActionButton)obj;
            b.ShowSelected();
            if (!PlayPossum)
                Execute(b.SelectedItem);
        }

        private void ShowSelected()
        {
            var item = SelectedItem;
            _main.Content = item == null ? null : new Rectangle { Width = 16, Height = 16, Fill = item.IconBrush };
            _main.ToolTip = item?.ToolTip;
        }

        private void RebuildList()
        {
            _list.Children.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                // This per-iteration copy is needed because every lambda would otherwise share i
                // and see Items.Count when clicked.
                int index = i;
                var b = new Button { Content = new Rectangle { Width = 16, Height = 16, Fill = Items[i].IconBrush }, ToolTip = Items[i].ToolTip, Margin = new Thickness(1) };
                b.Click += (s, e) =>
                {
                    _flyout.IsOpen = false;
                    // Setting an unchanged index raises no change callback, so picking the already
                    // selected entry runs its command directly.
                    if (SelectedIndex == index)
                        Execute(SelectedItem);
                    else
                        SelectedIndex = index;
                };
                _list.Children.Add(b);
            }
            ShowSelected();
        }

        private static void Execute(IFlyoutActionButtonItem item)
        {
            var cmd = item?.ClickCommand;
            if (cmd != null && cmd.CanExecute(null))
                cmd.Execute(null);
        }
    }
}
