// Stand-in for the Revit API (Autodesk.Revit.UI.PulldownButton): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    /// <summary>A ribbon button that drops down a list of push buttons.</summary>
    public class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> m_items = new List<PushButton>();

        public PulldownButton(string name)
            : base(name)
        {
        }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            var button = (PushButton)buttonData.CreateItem();
            m_items.Add(button);
            return button;
        }

        public IList<PushButton> GetItems() => new List<PushButton>(m_items);
    }
}
