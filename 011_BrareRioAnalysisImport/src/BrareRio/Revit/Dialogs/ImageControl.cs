using System.Windows.Controls;
using System.Windows.Media;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// Shows one picture.
    /// </summary>
    public class ImageControl : UserControl
    {
        public ImageControl(string name, ImageSource image)
        {
            // name must be a valid WPF element name, or setting Name throws.
            Name = name;
            Content = new Image { Source = image };
        }
    }
}
