// Stand-in for the Revit API (Autodesk.Revit.UI.ComboBoxMember): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    public class ComboBoxMember : RibbonItem
    {
        public ComboBoxMember(string name)
            : base(name)
        {
        }

        public string GroupName { get; set; }

        // Kept as object, so the type loads where WPF is missing (Mono); only the accessors need WPF.
        internal object m_image;

        public System.Windows.Media.ImageSource Image
        {
            get => (System.Windows.Media.ImageSource)m_image;
            set => m_image = value;
        }
    }
}
