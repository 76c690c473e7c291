// Stand-in for the Revit API (Autodesk.Revit.UI.ButtonData): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text)
            : base(name)
        {
            Text = text;
        }

        // Kept as object, so the type loads where WPF is missing (Mono); only the accessors need WPF.
        internal object m_image;

        public System.Windows.Media.ImageSource Image
        {
            get => (System.Windows.Media.ImageSource)m_image;
            set => m_image = value;
        }

        // Kept as object, so the type loads where WPF is missing (Mono); only the accessors need WPF.
        internal object m_largeImage;

        public System.Windows.Media.ImageSource LargeImage
        {
            get => (System.Windows.Media.ImageSource)m_largeImage;
            set => m_largeImage = value;
        }

        internal T FillButton<T>(T button) where T : RibbonButton
        {
            Fill(button);
            button.m_image = m_image;
            button.m_largeImage = m_largeImage;
            return button;
        }
    }
}
