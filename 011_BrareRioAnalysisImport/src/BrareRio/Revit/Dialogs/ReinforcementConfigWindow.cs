using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// The frame of the import and reinforcement settings dialogs: a window whose content is a
    /// grid (menu in column 0, content in column 1). It remembers the UI culture it was opened
    /// with, and whether it was closed.
    /// </summary>
    public class ReinforcementConfigWindow : Window
    {
        public ReinforcementConfigWindow(ResourceProvider.RevitAddin addin)
        {
            CurrentRevitCulture = Thread.CurrentThread.CurrentUICulture;
            MainPanel = new Grid();
            MainPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            MainPanel.ColumnDefinitions.Add(new ColumnDefinition());
            Content = MainPanel;
            Width = 900;
            Height = 600;
            Closed += (s, e) => IsClosed = true;
        }

        public Grid MainPanel { get; private set; }

        public CultureInfo CurrentRevitCulture { get; private set; }

        public bool IsClosed { get; private set; }
    }
}
