using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// A scrollable content area; its panel is a grid of three columns.
    /// </summary>
    public class ScrolledControl : UserControl
    {
        public ScrolledControl(string name)
        {
            Name = name;
            scrolledPanel = new Grid();
            for (int i = 0; i < 3; i++)
                scrolledPanel.ColumnDefinitions.Add(new ColumnDefinition());
            Content = new ScrollViewer { Content = scrolledPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public Grid scrolledPanel;
    }
}
