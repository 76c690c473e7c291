// Stand-in for the Revit API (Autodesk.Revit.UI.ComboBoxMemberData): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    public class ComboBoxMemberData : RibbonItemData
    {
        public ComboBoxMemberData(string name, string text)
            : base(name)
        {
            Text = text;
        }

        public string GroupName { get; set; }

        // Kept as object, so the type loads where WPF is missing (Mono); only the accessors need WPF.
        internal object m_image;

        public System.Windows.Media.ImageSource Image
        {
            get => (System.Windows.Media.ImageSource)m_image;
            set => m_image = value;
        }

        internal override RibbonItem CreateItem()
        {
            var member = Fill(new ComboBoxMember(Name));
            member.GroupName = GroupName;
            member.m_image = m_image;
            return member;
        }
    }
}
