// Stand-in for the Revit API (Autodesk.Revit.UI.PulldownButtonData): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text)
            : base(name, text)
        {
        }

        internal override RibbonItem CreateItem()
        {
            var button = Fill(new PulldownButton(Name));
            button.m_image = m_image;
            button.m_largeImage = m_largeImage;
            return button;
        }
    }
}
