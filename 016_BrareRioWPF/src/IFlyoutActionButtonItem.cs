using System.Windows.Input;
using System.Windows.Media;

namespace BrareRio.WPF
{
    /// <summary>
    /// An action button of a flyout: tooltip, the command its click runs, and the icon brush.
    /// </summary>
    public interface IFlyoutActionButtonItem
    {
        string ToolTip { get; }

        ICommand ClickCommand { get; }

        Brush IconBrush { get; }
    }
}
