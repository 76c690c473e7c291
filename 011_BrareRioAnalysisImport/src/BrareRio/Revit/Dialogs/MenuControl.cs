using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// The side menu of a settings dialog: category headers and entries. Selecting an entry raises
    /// switchTabEvent with its name; a click on the icon of an entry that can be switched off
    /// raises deactivateEvent.
    /// </summary>
    public class MenuControl : UserControl
    {
        public delegate void switchTabOnClick(string name);
        public delegate void deactivateOnClick(string name, MouseButtonEventArgs e);

        public event switchTabOnClick switchTabEvent;
        public event deactivateOnClick deactivateEvent;

        public ListBox itemsBox;

        public MenuControl()
        {
            itemsBox = new ListBox();
            itemsBox.SelectionChanged += (s, e) =>
            {
                MenuEntry entry = itemsBox.SelectedItem as MenuEntry;
                if (entry != null)
                    switchTabEvent?.Invoke(entry.MenuItem.Name);
            };
            Content = itemsBox;
        }

        public void AddCategory(string name)
        {
            itemsBox.Items.Add(new TextBlock { Text = name, FontWeight = System.Windows.FontWeights.Bold, IsEnabled = false });
        }

        public void AddMenuItem(string name, ImageSource icon)
        {
            itemsBox.Items.Add(new MenuEntry(new MenuEntry.Item(name, icon, icon), true));
        }

        /// <summary>
        /// An entry that can be switched on and off: it shows iconOn or iconOff.
        /// </summary>
        public void AddMenuItem(string name, ImageSource iconOn, ImageSource iconOff, bool isOn)
        {
            var entry = new MenuEntry(new MenuEntry.Item(name, iconOn, iconOff), isOn);
            entry.Image_01.MouseLeftButtonDown += (s, e) => deactivateEvent?.Invoke(name, e);
            itemsBox.Items.Add(entry);
        }

        public void ClearMenuItems()
        {
            itemsBox.Items.Clear();
        }
    }
}
