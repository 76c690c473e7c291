// The beam design dialog (missing from the repo): the plainest window over BeamDesignDlgData, written from its caller BeamDesignCmd.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Shows the design name and the immediate-calculation choice of the data; OK closes with true.
    /// </summary>
    public class BeamDesignDlg : Window, IDisposable
    {
        public BeamDesignDlg(BeamDesignDlgData data, IBeamDesignDataModelBusiness business, Window owner)
        {
            DataContext = data ?? throw new ArgumentNullException(nameof(data));
            if (owner != null) Owner = owner;

            Title = "Beam Design";
            SizeToContent = SizeToContent.WidthAndHeight;

            var name = new TextBox { MinWidth = 200, IsReadOnly = data.NameIsReadonly };
            name.SetBinding(TextBox.TextProperty, new Binding(nameof(BeamDesignDlgData.Name)));
            var immediately = new CheckBox { Content = "Calculate", DataContext = data.DialogLogic };
            immediately.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(BeamDesignDlgData.Logic.ProcessImmediately)));
            var ok = new Button { Content = "OK", MinWidth = 75, IsDefault = true };
            ok.Click += (s, e) => { DialogResult = true; Close(); };
            var cancel = new Button { Content = "Cancel", MinWidth = 75, IsCancel = true };

            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(name);
            panel.Children.Add(immediately);
            panel.Children.Add(ok);
            panel.Children.Add(cancel);
            Content = panel;
        }

        public void Dispose()
        {
            DataContext = null;
        }
    }
}
