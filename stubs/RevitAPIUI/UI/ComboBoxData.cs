// Stand-in for the Revit API (Autodesk.Revit.UI.ComboBoxData): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    public class ComboBoxData : RibbonItemData
    {
        public ComboBoxData(string name)
            : base(name)
        {
        }

        // Kept as object, so the type loads where WPF is missing (Mono); only the accessors need WPF.
        internal object m_image;

        public System.Windows.Media.ImageSource Image
        {
            get => (System.Windows.Media.ImageSource)m_image;
            set => m_image = value;
        }

        internal override RibbonItem CreateItem() => Fill(new ComboBox(Name));
    }
}
