// Stand-in for the Revit API (Autodesk.Revit.UI.PulldownButtonData): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    /// <summary>A button that drops down the push buttons added to it.</summary>
    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text)
            : base(name, text)
        {
        }

        internal override RibbonItem CreateItem() => FillButton(new PulldownButton(Name));
    }
}
