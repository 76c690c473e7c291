using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// One entry of a MenuControl: its icon (bound to the item's Source or Alternative picture)
    /// and its name.
    /// </summary>
    public class MenuEntry : StackPanel
    {
        public class Item
        {
            public Item(string name, ImageSource source, ImageSource alternative)
            {
                Name = name;
                Source = source;
                Alternative = alternative;
            }

            public string Name { get; private set; }
            public ImageSource Source { get; private set; }
            public ImageSource Alternative { get; private set; }
        }

        public MenuEntry(Item item, bool isOn)
        {
            MenuItem = item;
            Orientation = Orientation.Horizontal;
            DataContext = item;
            Image_01 = new Image { Width = 32, Height = 32 };
            Image_01.SetBinding(Image.SourceProperty, new Binding(isOn ? "Source" : "Alternative"));
            Children.Add(Image_01);
            Children.Add(new TextBlock { Text = item.Name });
        }

        public Item MenuItem { get; private set; }

        public Image Image_01 { get; private set; }
    }
}
